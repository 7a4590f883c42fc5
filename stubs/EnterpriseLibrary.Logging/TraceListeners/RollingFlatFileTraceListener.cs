// Part of the stand-in for Enterprise Library Logging, written from its callers.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners
{
    /// <summary>
    /// Writes one line per entry ("timestamp severity: message") to a file and flushes it each
    /// time. Before an entry that would take the file past RollSizeKB, or once the RollInterval
    /// since the file was started has passed, the file is archived as
    /// "name.yyyy-MM-dd.ext" (Overwrite) or "name.yyyy-MM-dd.N.ext" (Increment), dated by the
    /// file's start, and a new file is started; only the newest MaxArchivedFiles archives are kept.
    /// </summary>
    internal sealed class RollingFlatFileTraceListener : TraceListener
    {
        private const string TimestampFormat = "yyyy-MM-dd HH:mm:ss.fff";
        /// <summary>
        /// The archive date pattern is fixed in this stub, while Enterprise Library takes it from
        /// the listener data's timestamp pattern, which defaults to this same value.
        /// </summary>
        private const string ArchiveDateFormat = "yyyy-MM-dd";

        private static readonly Encoding FileEncoding = new UTF8Encoding(false);

        private readonly object sync = new object();
        private readonly string fileName;
        private readonly long rollSizeBytes;
        private readonly int maxArchivedFiles;
        private readonly RollFileExistsBehavior rollFileExistsBehavior;
        private readonly RollInterval rollInterval;

        private string path;
        private StreamWriter writer;
        private DateTime fileStart;
        private bool disposed;

        public RollingFlatFileTraceListener(RollingFlatFileTraceListenerData data)
            : base(data.Name)
        {
            Filter = new EventTypeFilter(data.Filter);
            fileName = data.FileName;
            rollSizeBytes = data.RollSizeKB * 1024L;
            maxArchivedFiles = data.MaxArchivedFiles;
            rollFileExistsBehavior = data.RollFileExistsBehavior;
            rollInterval = data.RollInterval;
        }

        public override bool IsThreadSafe
        {
            get { return true; }
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            if (Filter != null && !Filter.ShouldTrace(eventCache, source, eventType, id, message, null, null, null))
            {
                return;
            }
            lock (sync)
            {
                var now = DateTime.Now;
                // Each entry is written as one fixed-format line with no formatter, header or
                // footer, unlike Enterprise Library's listener, which writes each entry through
                // its configured formatter between header and footer lines.
                Append(now.ToString(TimestampFormat, CultureInfo.InvariantCulture) + " "
                    + eventType.ToString().PadRight(11) + ": " + message + Environment.NewLine, now);
            }
        }

        public override void Write(string message)
        {
            lock (sync)
            {
                Append(message, DateTime.Now);
            }
        }

        public override void WriteLine(string message)
        {
            lock (sync)
            {
                Append(message + Environment.NewLine, DateTime.Now);
            }
        }

        public override void Flush()
        {
            lock (sync)
            {
                if (writer != null)
                {
                    writer.Flush();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (sync)
                {
                    disposed = true;
                    Close(false);
                }
            }
            base.Dispose(disposing);
        }

        private void Append(string text, DateTime now)
        {
            if (disposed)
            {
                return;
            }
            try
            {
                if (writer == null)
                {
                    Open(now);
                }
                if (RollDue(FileEncoding.GetByteCount(text), now))
                {
                    Roll(now);
                }
                writer.Write(text);
                writer.Flush();
            }
            catch
            {
                // The next entry opens the file again.
                Close(true);
                throw;
            }
        }

        private void Open(DateTime now)
        {
            if (path == null)
            {
                if (string.IsNullOrEmpty(fileName))
                {
                    throw new InvalidOperationException("The listener '" + Name + "' has no file name.");
                }
                // The name is written Windows style; elsewhere the backslash must become the local separator.
                string local = fileName.Replace('\\', Path.DirectorySeparatorChar);
                path = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, local));
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var info = new FileInfo(path);
            fileStart = info.Exists && info.Length > 0 ? StartOf(info) : now;
            var stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            writer = new StreamWriter(stream, FileEncoding);
        }

        private void Close(bool quietly)
        {
            if (writer == null)
            {
                return;
            }
            try
            {
                writer.Dispose();
            }
            catch (IOException)
            {
                if (!quietly)
                {
                    throw;
                }
            }
            finally
            {
                writer = null;
            }
        }

        private bool RollDue(long entryBytes, DateTime now)
        {
            long length = writer.BaseStream.Length;
            DateTime? next = NextRoll();
            if (length == 0)
            {
                // Nothing to archive: an empty file counts as started now.
                if (next.HasValue && now >= next.Value)
                {
                    fileStart = now;
                }
                return false;
            }
            return (rollSizeBytes > 0 && length + entryBytes > rollSizeBytes)
                || (next.HasValue && now >= next.Value);
        }

        private DateTime? NextRoll()
        {
            switch (rollInterval)
            {
                case RollInterval.Minute:
                    return fileStart.AddMinutes(1);
                case RollInterval.Hour:
                    return fileStart.AddHours(1);
                case RollInterval.Day:
                    return fileStart.AddDays(1);
                case RollInterval.Week:
                    return fileStart.AddDays(7);
                case RollInterval.Month:
                    return fileStart.AddMonths(1);
                case RollInterval.Year:
                    return fileStart.AddYears(1);
                case RollInterval.Midnight:
                    return fileStart.Date.AddDays(1);
                default:
                    return null;
            }
        }

        private void Roll(DateTime now)
        {
            Close(false);
            try
            {
                string archive = ArchiveName();
                if (File.Exists(archive))
                {
                    File.Delete(archive);
                }
                File.Move(path, archive);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // The entry still goes to the current file; the next entry tries the roll again.
                Trace.TraceWarning("The log file '{0}' cannot be archived: {1}", path, ex.Message);
                Open(now);
                return;
            }
            DeleteOldArchives();
            Open(now);
        }

        private string ArchiveName()
        {
            string date = fileStart.ToString(ArchiveDateFormat, CultureInfo.InvariantCulture);
            string stem = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path)) + "." + date;
            if (rollFileExistsBehavior == RollFileExistsBehavior.Overwrite)
            {
                return stem + Path.GetExtension(path);
            }
            int last = Archives().Where(a => a.Date == date).Select(a => a.Number).DefaultIfEmpty(0).Max();
            return stem + "." + (last + 1).ToString(CultureInfo.InvariantCulture) + Path.GetExtension(path);
        }

        private void DeleteOldArchives()
        {
            if (maxArchivedFiles <= 0)
            {
                return;
            }
            // The date and number in the names give the order of the archives, oldest first.
            var archives = Archives()
                .OrderBy(a => a.Date, StringComparer.Ordinal)
                .ThenBy(a => a.Number)
                .ToList();
            foreach (var archive in archives.Take(archives.Count - maxArchivedFiles))
            {
                try
                {
                    File.Delete(archive.Path);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    Trace.TraceWarning("The old log archive '{0}' cannot be deleted: {1}", archive.Path, ex.Message);
                }
            }
        }

        /// <summary>
        /// The archives of this file: "name.date.ext" (number 0) and "name.date.N.ext".
        /// </summary>
        private ArchiveFile[] Archives()
        {
            string stem = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);
            var pattern = new Regex("^" + Regex.Escape(stem) + @"\.(\d{4}-\d{2}-\d{2})(?:\.(\d{1,9}))?"
                + Regex.Escape(extension) + "$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            return Directory.GetFiles(Path.GetDirectoryName(path), stem + ".*")
                .Select(f => new { File = f, Match = pattern.Match(Path.GetFileName(f)) })
                .Where(x => x.Match.Success)
                .Select(x => new ArchiveFile
                {
                    Path = x.File,
                    Date = x.Match.Groups[1].Value,
                    Number = x.Match.Groups[2].Success ? int.Parse(x.Match.Groups[2].Value, CultureInfo.InvariantCulture) : 0
                })
                .ToArray();
        }

        /// <summary>
        /// When an existing file was started: the timestamp of its first entry, else the earlier
        /// of its creation and last write times.
        /// </summary>
        private static DateTime StartOf(FileInfo info)
        {
            string firstLine;
            using (var stream = new FileStream(info.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream, FileEncoding))
            {
                firstLine = reader.ReadLine() ?? "";
            }
            DateTime start;
            if (firstLine.Length >= TimestampFormat.Length
                && DateTime.TryParseExact(firstLine.Substring(0, TimestampFormat.Length), TimestampFormat,
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out start))
            {
                return start;
            }
            return info.CreationTime < info.LastWriteTime ? info.CreationTime : info.LastWriteTime;
        }

        private sealed class ArchiveFile
        {
            public string Path;
            public string Date;
            public int Number;
        }
    }
}
