namespace VWChecker
{
    public static class AppVersions
    {
        /// <summary>
        /// The version of this build; every product of it shares the one version.
        /// </summary>
        public static string getVersion(string name)
        {
            return typeof(AppVersions).Assembly.GetName().Version.ToString();
        }
    }
}
