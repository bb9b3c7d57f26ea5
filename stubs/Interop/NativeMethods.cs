// Stand-in for the Windows window calls, which these machines lack: no window has a title
// here, and flashing a window does nothing.
namespace Interop
{
    using System;

    /// <summary>
    /// Window calls of the stand-in.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Returns the window's title: always empty here.
        /// </summary>
        internal static string GetWindowText(IntPtr handle)
        {
            return string.Empty;
        }

        /// <summary>
        /// Flashes the window once: does nothing here.
        /// </summary>
        internal static bool FlashWindow(IntPtr handle, bool invert)
        {
            return false;
        }
    }
}
