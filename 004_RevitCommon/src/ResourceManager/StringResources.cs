namespace ResourceManager
{
    /// <summary>
    /// The product's hidden string table is not shipped: every number answers the same neutral
    /// form "#number|*", which names the number and stays a valid file-dialog filter.
    /// </summary>
    internal static class StringResources
    {
        internal static string sLeW63PtFK(int id)
        {
            return "#" + id + "|*";
        }
    }
}
