namespace Logging
{
    using System;
    using BramebexHHGenerator.Log;

    /// <summary>
    /// Writes the program's log entries through an ILogger.
    /// </summary>
    internal static class Logger
    {
        /// <summary>
        /// The logger the entries go to.
        /// </summary>
        private static readonly ILogger log = new Log4NetLogger();

        /// <summary>
        /// Writes a fatal entry under a category.
        /// </summary>
        public static void Fatal(string category, Exception exception)
        {
            Logger.log.Write(category, exception != null ? exception.Message : string.Empty, exception, LogMessageType.Fatal);
        }

        /// <summary>
        /// Writes an error entry under a category.
        /// </summary>
        public static void Error(string category, object source, object message, Exception exception)
        {
            Logger.log.Write(category, Logger.Describe(source, message), exception, LogMessageType.Error);
        }

        /// <summary>
        /// Writes an error entry for a type.
        /// </summary>
        public static void Error(Type type, object source, object message)
        {
            Logger.log.Write(type, Logger.Describe(source, message), LogMessageType.Error);
        }

        /// <summary>
        /// Writes an error entry for a type.
        /// </summary>
        public static void Error(Type type, object source, object message, Exception exception)
        {
            Logger.log.Write(type, Logger.Describe(source, message), exception, LogMessageType.Error);
        }

        /// <summary>
        /// Writes a debug entry for a type.
        /// </summary>
        public static void Debug(Type type, object source, object message)
        {
            Logger.log.Write(type, Logger.Describe(source, message), LogMessageType.Debug);
        }

        /// <summary>
        /// Writes a warning for a type.
        /// </summary>
        public static void Warn(Type type, object message)
        {
            Logger.log.Write(type, message, LogMessageType.Warn);
        }

        /// <summary>
        /// Puts the source's type name before the message.
        /// </summary>
        private static string Describe(object source, object message)
        {
            return string.Format("{0}: {1}", source != null ? source.GetType().Name : string.Empty, message);
        }
    }
}
