namespace WindowEvents
{
    using System;

    /// <summary>
    /// Published for a window whose table readers are to be dropped.
    /// </summary>
    internal class WindowHandleEvent
    {
        /// <summary>
        /// The window handle.
        /// </summary>
        private readonly IntPtr handle;

        public WindowHandleEvent(IntPtr handle)
        {
            this.handle = handle;
        }

        public IntPtr Handle()
        {
            return this.handle;
        }
    }
}
