/*
 * Cursor contract whose Advance takes a handle and returns an int, plus Reset.
 */
namespace Cursors
{
    internal interface IHandleCursor
    {
        int Advance(nint handle);
        void Reset();
    }
}
