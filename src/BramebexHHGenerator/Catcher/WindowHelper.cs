namespace BramebexHHGenerator.Catcher
{
    using System;

    /// <summary>
    /// Acts on table windows through the window calls.
    /// </summary>
    internal class WindowHelper : IWindowHelper
    {
        public void FlashWindow(IntPtr window)
        {
            Interop.NativeMethods.FlashWindow(window, true);
        }
    }
}
