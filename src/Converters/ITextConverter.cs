/*
 * Declares a text-conversion contract: one method takes a string and an nint, and three map a
 * ValueHolder.ValueKind to a string.
 */
namespace Converters
{
    internal interface ITextConverter
    {
        string ConvertPrefix(string text, nint value);

        string ToDisplayText(ValueHolder.ValueKind kind);

        string ToShortText(ValueHolder.ValueKind kind);

        string ToFullText(ValueHolder.ValueKind kind);
    }
}
