// Stand-in for the maker's SDK (see README.md): loggers that write one line per trace to standard error.
using System;

namespace Lantedor.DeviceIntegration.Logging
{
    /// <summary>
    /// Trace levels, from the most to the least detailed.
    /// </summary>
    public enum LogLevel
    {
        Verbose,
        Debug,
        Info,
        Warning,
    }

    /// <summary>
    /// Writes traces of one level.
    /// </summary>
    public sealed class LogWriter
    {
        private readonly string m_source;
        private readonly LogLevel m_level;

        internal LogWriter(string source, LogLevel level)
        {
            m_source = source;
            m_level = level;
        }

        /// <summary>
        /// Writes <paramref name="message"/>.
        /// </summary>
        public void Trace(string message)
        {
            Write(message, null, null);
        }

        /// <summary>
        /// Writes <paramref name="message"/> followed by <paramref name="details"/>.
        /// </summary>
        public void Trace(string message, object details)
        {
            Write(message, details, null);
        }

        /// <summary>
        /// Writes <paramref name="message"/> followed by the exception's type and message.
        /// </summary>
        public void Trace(System.Exception exception, string message)
        {
            Write(message, null, exception);
        }

        /// <summary>
        /// Writes the message, the details and the exception's type and message.
        /// </summary>
        public void Trace(System.Exception exception, string message, object details)
        {
            Write(message, details, exception);
        }

        private void Write(string message, object details, System.Exception exception)
        {
            string line = $"{DateTime.UtcNow:O} {m_level} {m_source}: {message}";
            if (details != null)
            {
                line += $" | {details}";
            }
            if (exception != null)
            {
                line += $" | {exception.GetType().Name}: {exception.Message}";
            }
            Console.Error.WriteLine(line);
        }
    }

    /// <summary>
    /// A logger: each level is null when it is below the threshold.
    /// </summary>
    public interface ILogger : IDisposable
    {
        /// <summary>
        /// The writer of verbose traces.
        /// </summary>
        LogWriter Verbose { get; }

        /// <summary>
        /// The writer of debug traces.
        /// </summary>
        LogWriter Debug { get; }

        /// <summary>
        /// The writer of information traces.
        /// </summary>
        LogWriter Info { get; }

        /// <summary>
        /// The writer of warning traces.
        /// </summary>
        LogWriter Warning { get; }
    }

    /// <summary>
    /// Creates loggers. The threshold is <see cref="LogLevel.Info"/> unless the environment variable
    /// <c>LantedorLogLevel</c> names another level; it is read when a logger is created.
    /// </summary>
    public static class LoggerFactory
    {
        /// <summary>
        /// Creates a logger whose traces are named after <paramref name="type"/>.
        /// </summary>
        public static ILogger CreateClassLogger(Type type)
        {
            return new Logger(type.Name);
        }

        /// <summary>
        /// Creates a logger whose traces name the instance's type and <paramref name="instanceName"/>.
        /// </summary>
        public static ILogger CreateInstanceLogger(object instance, string instanceName)
        {
            return new Logger($"{instance.GetType().Name}[{instanceName}]");
        }

        private sealed class Logger : ILogger
        {
            public Logger(string source)
            {
                LogLevel threshold = Enum.TryParse(Environment.GetEnvironmentVariable("LantedorLogLevel"), true, out LogLevel level) ? level : LogLevel.Info;
                Verbose = Create(source, LogLevel.Verbose, threshold);
                Debug = Create(source, LogLevel.Debug, threshold);
                Info = Create(source, LogLevel.Info, threshold);
                Warning = Create(source, LogLevel.Warning, threshold);
            }

            public LogWriter Verbose { get; }

            public LogWriter Debug { get; }

            public LogWriter Info { get; }

            public LogWriter Warning { get; }

            public void Dispose()
            {
            }

            private static LogWriter Create(string source, LogLevel level, LogLevel threshold)
            {
                return level >= threshold ? new LogWriter(source, level) : null;
            }
        }
    }
}
