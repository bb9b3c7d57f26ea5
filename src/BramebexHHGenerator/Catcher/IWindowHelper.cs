namespace BramebexHHGenerator.Catcher
{
    using System;

    /// <summary>
    /// Acts on table windows.
    /// </summary>
    internal interface IWindowHelper
    {
        void FlashWindow(IntPtr window);
    }
}
