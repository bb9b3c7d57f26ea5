namespace BramebexHHGenerator.Log
{
    /// <summary>
    /// The kind of a log entry.
    /// </summary>
    internal enum LogMessageType
    {
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }
}
