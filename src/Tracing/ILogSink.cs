namespace Tracing
{
    /// <summary>
    /// Takes traced messages.
    /// </summary>
    internal interface ILogSink
    {
        void d74sQvfvTI(string message);
    }
}
