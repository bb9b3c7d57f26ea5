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
    }
}
