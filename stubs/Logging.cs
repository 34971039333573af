// Stand-in for the maker's logging libraries (Lantedor.Diagnostics.Logging and
// Lantedor.VideoSurveillance.Common.Diagnostics.Logging): each logger writes its entries to standard error.
// Only the members that the plug-in uses, written from its calls.
using System;
using Lantedor.VideoSurveillance.Common.Diagnostics.Logging;

namespace Lantedor.Diagnostics.Logging
{
    /// <summary>
    /// Creates the loggers.
    /// </summary>
    public static class GlobalLogManager
    {
        /// <summary>
        /// Creates a logger for an object: Info, Warning and Error are on, Debug and Performance off.
        /// </summary>
        public static ILogger CreateInstanceLogger(Object owner)
        {
            return new InstanceLogger(owner.GetType().Name);
        }

        private sealed class InstanceLogger : ILogger
        {
            public InstanceLogger(String owner)
            {
                Info = new LevelLogger(owner, "INFO");
                Warning = new LevelLogger(owner, "WARNING");
                Error = new LevelLogger(owner, "ERROR");
            }

            public LevelLogger Debug => null;

            public LevelLogger Info { get; }

            public LevelLogger Warning { get; }

            public LevelLogger Error { get; }

            public LevelLogger Performance => null;

            public void TraceWarning(String message)
            {
                Warning.Trace(message);
            }

            public void TraceWarning(Exception exception, String message)
            {
                Warning.Trace(exception, message);
            }

            public void Dispose()
            {
                Console.Error.Flush();
            }
        }
    }

    /// <summary>
    /// A logger: one <see cref="LevelLogger"/> a level, null while that level is off.
    /// </summary>
    public interface ILogger : IDisposable
    {
        /// <summary>The debug level, or null.</summary>
        LevelLogger Debug { get; }

        /// <summary>The info level, or null.</summary>
        LevelLogger Info { get; }

        /// <summary>The warning level, or null.</summary>
        LevelLogger Warning { get; }

        /// <summary>The error level, or null.</summary>
        LevelLogger Error { get; }

        /// <summary>The performance level, or null.</summary>
        LevelLogger Performance { get; }

        /// <summary>Writes a warning.</summary>
        void TraceWarning(String message);

        /// <summary>Writes a warning with its exception.</summary>
        void TraceWarning(Exception exception, String message);
    }

    /// <summary>
    /// Writes the entries of one level of a logger.
    /// </summary>
    public sealed class LevelLogger
    {
        private readonly String m_prefix;

        /// <summary>Initializes a new instance of the <see cref="LevelLogger"/> class.</summary>
        public LevelLogger(String owner, String level)
        {
            m_prefix = $"{level} {owner}: ";
        }

        /// <summary>Writes a message.</summary>
        public void Trace(String message)
        {
            Console.Error.WriteLine(m_prefix + message);
        }

        /// <summary>Writes a message with its exception, and gives the entry for more detail.</summary>
        public TraceEntry Trace(Exception exception, String message)
        {
            var entry = new TraceEntry(exception, message);
            Trace(entry);
            return entry;
        }

        /// <summary>Writes an entry.</summary>
        public void Trace(TraceEntry entry)
        {
            Trace($"{entry.Message}: {entry.Exception}");
            if (entry.DetailedMessage != null)
            {
                Console.Error.WriteLine(entry.DetailedMessage);
            }
        }
    }
}

namespace Lantedor.VideoSurveillance.Common.Diagnostics.Logging
{
    /// <summary>
    /// A log entry about an exception.
    /// </summary>
    public class TraceEntry
    {
        /// <summary>Initializes a new instance of the <see cref="TraceEntry"/> class.</summary>
        public TraceEntry(Exception exception, String message)
        {
            Exception = exception;
            Message = message;
        }

        /// <summary>The exception.</summary>
        public Exception Exception { get; }

        /// <summary>The message.</summary>
        public String Message { get; }

        /// <summary>More detail, written after the message.</summary>
        public String DetailedMessage { get; set; }
    }
}

namespace Lantedor.VideoSurveillance.Common.Diagnostics.Logging.Extensions
{
    /// <summary>
    /// Extensions of <see cref="TraceEntry"/>.
    /// </summary>
    public static class TraceEntryExtensions
    {
        /// <summary>Adds detail to an entry that has been written, and writes it after it.</summary>
        public static TraceEntry WithDetailedMessage(this TraceEntry entry, String detailedMessage)
        {
            entry.DetailedMessage = detailedMessage;
            Console.Error.WriteLine(detailedMessage);
            return entry;
        }
    }
}
