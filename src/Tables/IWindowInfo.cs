namespace Tables
{
    using System;

    /// <summary>
    /// A table reader bound to a window.
    /// </summary>
    internal interface IWindowInfo
    {
        /// <summary>
        /// The table's window handle.
        /// </summary>
        IntPtr mUlFecdZiw();

        /// <summary>
        /// The table id.
        /// </summary>
        uint yrkFmXB5NE();

        /// <summary>
        /// Sets the table id.
        /// </summary>
        void FYlFQpwE4L(uint id);

        /// <summary>
        /// Reads a forwarded message.
        /// </summary>
        void XssFW9eLCk<T>(T data);
    }
}
