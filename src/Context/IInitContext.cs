namespace Context
{
    /// <summary>
    /// What a listener gets when it is initialized.
    /// </summary>
    internal interface IInitContext
    {
        /// <summary>
        /// The sink that traced messages go to.
        /// </summary>
        Tracing.ILogSink GetLogSink();
    }
}
