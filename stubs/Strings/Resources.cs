// Stand-in for the program's protected string table, whose texts stay hidden. Each call
// returns a placeholder that names the id: "S" followed by the id, for example "S29220".
namespace Strings
{
    /// <summary>
    /// Placeholder string table.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Returns the placeholder for the given string id.
        /// </summary>
        internal static string PepD9sAI71(int id)
        {
            return "S" + id.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns the placeholder for the given string id.
        /// </summary>
        internal static string GetString(int id)
        {
            return Resources.PepD9sAI71(id);
        }
    }
}
