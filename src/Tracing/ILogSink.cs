namespace Tracing
{
    /// <summary>
    /// Takes traced messages.
    /// </summary>
    internal interface ILogSink
    {
        void Write(string message);
    }
}
