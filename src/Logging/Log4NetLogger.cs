/*
 * Maps the program's log entries onto log4net. The static constructor configures this assembly's
 * log4net repository once, with a single file appender. The four public Write overloads pick a
 * logger either by type or by name. All of them end in the one private Write, which chooses the
 * log4net level from the entry's LogMessageType; an entry without an exception passes null for it.
 */
namespace Logging
{
    using System;
    using System.IO;
    using BramebexHHGenerator.Log;
    using log4net;
    using log4net.Appender;
    using log4net.Config;
    using log4net.Layout;

    /// <summary>
    /// Writes log entries with log4net into a file beside the program.
    /// </summary>
    internal class Log4NetLogger : ILogger
    {
        /// <summary>
        /// Configures log4net once, with a file appender beside the program.
        /// </summary>
        static Log4NetLogger()
        {
            PatternLayout layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline%exception");
            FileAppender appender = new FileAppender();
            // BaseDirectory is the program's folder, so the log file does not move with the
            // current directory.
            appender.File = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HHGenerator.log");
            appender.AppendToFile = true;
            // MinimalLock opens the file only for each write, so the file is not held open between
            // entries.
            appender.LockingModel = new FileAppender.MinimalLock();
            appender.Layout = layout;
            // log4net takes up the settings above only when ActivateOptions runs, so this call
            // must follow them and come before Configure.
            appender.ActivateOptions();
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(Log4NetLogger).Assembly), appender);
        }

        public void Write(Type sourceType, object message, LogMessageType messageType)
        {
            Log4NetLogger.Write(LogManager.GetLogger(sourceType), message, null, messageType);
        }

        public void Write(Type sourceType, object message, Exception exception, LogMessageType messageType)
        {
            Log4NetLogger.Write(LogManager.GetLogger(sourceType), message, exception, messageType);
        }

        public void Write(string sourceName, object message, LogMessageType messageType)
        {
            // The named logger is looked up in this assembly's repository, which is the one the
            // static constructor configured.
            Log4NetLogger.Write(LogManager.GetLogger(typeof(Log4NetLogger).Assembly, sourceName), message, null, messageType);
        }

        public void Write(string sourceName, object message, Exception exception, LogMessageType messageType)
        {
            Log4NetLogger.Write(LogManager.GetLogger(typeof(Log4NetLogger).Assembly, sourceName), message, exception, messageType);
        }

        /// <summary>
        /// Writes the entry at the level of its message type.
        /// </summary>
        private static void Write(ILog log, object message, Exception exception, LogMessageType messageType)
        {
            switch (messageType)
            {
                case LogMessageType.Debug:
                    log.Debug(message, exception);
                    break;
                case LogMessageType.Info:
                    log.Info(message, exception);
                    break;
                case LogMessageType.Warn:
                    log.Warn(message, exception);
                    break;
                case LogMessageType.Error:
                    log.Error(message, exception);
                    break;
                // Fatal, and any value outside the enum, both land here.
                default:
                    log.Fatal(message, exception);
                    break;
            }
        }
    }
}
