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
        IntPtr WindowHandle();

        /// <summary>
        /// The table id.
        /// </summary>
        uint TableId();

        /// <summary>
        /// Sets the table id.
        /// </summary>
        void SetTableId(uint id);

        /// <summary>
        /// Reads a forwarded message.
        /// </summary>
        void ProcessData<T>(T data);
    }
}
