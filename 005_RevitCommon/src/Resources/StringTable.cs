namespace Resources
{
    /// <summary>
    /// The product's hidden string table is not shipped: every number answers the same neutral
    /// form "#number|*", which names the number and stays a valid file-dialog filter.
    /// </summary>
    internal static class StringTable
    {
        internal static string Lflo7wUq6q(int id)
        {
            return "#" + id + "|*";
        }
    }
}
