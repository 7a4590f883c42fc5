// Part of the stand-in for the maker's logging facade, written from its callers.
using System;
using System.Diagnostics;
using System.Globalization;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Quaratro.Framework.Logging
{
    /// <summary>
    /// Writes to the "General" category of the Enterprise Library Logger. With arguments the
    /// text is a format string; without, it is written as is.
    /// </summary>
    public static class Log
    {
        private const string Category = "General";

        public static void Debug(string format, params object[] args)
        {
            Write(TraceEventType.Verbose, Format(format, args));
        }

        public static void Info(string format, params object[] args)
        {
            Write(TraceEventType.Information, Format(format, args));
        }

        public static void Error(string format, params object[] args)
        {
            Write(TraceEventType.Error, Format(format, args));
        }

        /// <summary>
        /// Writes the exception's type, message and stack trace.
        /// </summary>
        public static void Error(Exception ex)
        {
            if (ex == null)
            {
                return;
            }
            Write(TraceEventType.Error, ex.GetType().FullName + ": " + ex.Message + Environment.NewLine + ex.StackTrace);
        }

        public static void Fatal(string format, params object[] args)
        {
            Write(TraceEventType.Critical, Format(format, args));
        }

        public static void Write(TraceEventType severity, string message)
        {
            Logger.Write(message, Category, severity);
        }

        private static string Format(string format, object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return format;
            }
            try
            {
                return string.Format(CultureInfo.InvariantCulture, format, args);
            }
            catch (FormatException)
            {
                // A bad format string must not make logging throw; the text and arguments are kept.
                return format + " [" + string.Join(", ", args) + "]";
            }
        }
    }
}
