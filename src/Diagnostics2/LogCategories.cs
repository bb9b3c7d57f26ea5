namespace Diagnostics2
{
    /// <summary>
    /// The log categories.
    /// </summary>
    internal static class LogCategories
    {
        /// <summary>
        /// The default category.
        /// </summary>
        public static string Default()
        {
            return "HHGenerator";
        }

        /// <summary>
        /// The default category.
        /// </summary>
        public static string xOLCx93g0A()
        {
            return LogCategories.Default();
        }
    }
}
