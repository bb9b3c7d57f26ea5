/*
 * Attaches an in-memory log4net appender to the root logger of the repository that
 * Logging.Logger's assembly uses. Tests can then read the rendered messages logged until Dispose
 * detaches the appender.
 */
namespace HHGenerator.Tests
{
    using System;
    using System.Linq;
    using log4net;
    using log4net.Appender;
    using log4net.Repository.Hierarchy;

    /// <summary>
    /// Collects the messages that the program logs while it is open.
    /// </summary>
    internal sealed class LogCapture : IDisposable
    {
        private readonly MemoryAppender appender = new MemoryAppender();

        private readonly Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository(typeof(Logging.Logger).Assembly);

        public LogCapture()
        {
            this.hierarchy.Root.AddAppender(this.appender);
        }

        public string[] Messages
        {
            // Returns a snapshot, so events logged later need another read.
            get { return this.appender.GetEvents().Select(x => x.RenderedMessage).ToArray(); }
        }

        public void Dispose()
        {
            this.hierarchy.Root.RemoveAppender(this.appender);
        }
    }
}
