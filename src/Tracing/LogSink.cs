namespace Tracing
{
    /// <summary>
    /// Writes each traced message to the log.
    /// </summary>
    internal class LogSink : ILogSink
    {
        public void Write(string message)
        {
            Logging.Logger.Debug(typeof(LogSink), this, message);
        }
    }
}
