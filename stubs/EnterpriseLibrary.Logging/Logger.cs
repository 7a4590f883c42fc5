// Part of the stand-in for Enterprise Library Logging, written from its callers.
using System.Diagnostics;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    /// <summary>
    /// The process-wide log writer, configured from the application's configuration file.
    /// </summary>
    public static class Logger
    {
        private static readonly LogWriter writer = new LogWriter();

        public static LogWriter Writer
        {
            get { return writer; }
        }

        /// <summary>
        /// Writes the message to the category's source (the default category's when category is
        /// null or empty); never throws.
        /// </summary>
        public static void Write(string message, string category, TraceEventType severity)
        {
            writer.Write(message, category, severity);
        }

        /// <summary>
        /// The logging section changed: the writer rebuilds from the file now.
        /// </summary>
        internal static void Reconfigure()
        {
            writer.MarkStale();
            writer.EnsureCurrent();
        }
    }
}
