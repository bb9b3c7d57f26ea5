namespace Context
{
    /// <summary>
    /// Hands the log sink to a listener.
    /// </summary>
    internal class InitContext : IInitContext
    {
        /// <summary>
        /// The log sink.
        /// </summary>
        private readonly Tracing.ILogSink logSink;

        public InitContext(Tracing.ILogSink logSink)
        {
            this.logSink = logSink;
        }

        public Tracing.ILogSink GetLogSink()
        {
            return this.logSink;
        }
    }
}
