namespace BramebexHHGenerator.Catcher
{
    /// <summary>
    /// The names that the services of a site and format are registered under.
    /// </summary>
    internal static class ServiceKeys
    {
        /// <summary>
        /// The name of the IHandFileNamer for a site and format.
        /// </summary>
        public static string GetHandFormatterKey(PokerSiteEnum site, bool alternate)
        {
            return string.Format("HandFormatter.{0}.{1}", site, alternate ? "Alternate" : "Standard");
        }
    }
}
