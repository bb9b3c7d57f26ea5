namespace Converters
{
    /// <summary>
    /// Holds the kinds of value that an ITextConverter names.
    /// </summary>
    internal class ValueHolder
    {
        /// <summary>
        /// A kind of value.
        /// </summary>
        internal enum ValueKind
        {
            None
        }
    }
}
