namespace Dispatch
{
    using System.Globalization;

    /// <summary>
    /// Parses the ids of forwarded messages.
    /// </summary>
    internal static class MessageIdParser
    {
        /// <summary>
        /// Turns the message key into the table id.
        /// </summary>
        public static uint ParseTableId(string uid)
        {
            return uint.Parse(uid, CultureInfo.InvariantCulture);
        }
    }
}
