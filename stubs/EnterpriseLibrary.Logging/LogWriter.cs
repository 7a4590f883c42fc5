// Part of the stand-in for Enterprise Library Logging, written from its callers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    /// <summary>
    /// Routes entries to the listeners of their category source. Built from the logging section
    /// of the application's configuration file; when told the section changed it rebuilds, keeping
    /// one wrapper per listener name and giving each a new inner listener.
    /// </summary>
    public class LogWriter
    {
        private readonly object sync = new object();
        private Dictionary<string, ReconfigurableTraceListenerWrapper> wrappers =
            new Dictionary<string, ReconfigurableTraceListenerWrapper>(StringComparer.Ordinal);
        private IDictionary<string, LogSource> sources;
        private string defaultCategory;
        private volatile bool stale = true;

        internal LogWriter()
        {
        }

        /// <summary>
        /// The category sources by name (read only).
        /// </summary>
        public IDictionary<string, LogSource> TraceSources
        {
            get
            {
                EnsureCurrent();
                return sources;
            }
        }

        internal void Write(string message, string category, TraceEventType severity)
        {
            try
            {
                EnsureCurrent();
                lock (sync)
                {
                    LogSource source;
                    string name = string.IsNullOrEmpty(category) ? defaultCategory : category;
                    if (name == null || !sources.TryGetValue(name, out source))
                    {
                        // A category with no configured source is dropped silently in this stub,
                        // while Enterprise Library sends such entries to its unprocessed-category
                        // special source when that source has listeners.
                        return;
                    }
                    if (((int)source.Level & (int)severity) == 0)
                    {
                        return;
                    }
                    var cache = new TraceEventCache();
                    foreach (var listener in source.Listeners)
                    {
                        try
                        {
                            listener.TraceEvent(cache, source.Name, severity, 0, message);
                        }
                        catch (Exception ex)
                        {
                            // Listener failures are reported only to System.Diagnostics.Trace
                            // here, whereas Enterprise Library reports them through its logging
                            // errors and warnings special source.
                            Trace.TraceError("Logging to listener '{0}' failed: {1}", listener.Name, ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Logging failed: {0}", ex);
            }
        }

        internal void MarkStale()
        {
            stale = true;
        }

        internal void EnsureCurrent()
        {
            if (!stale)
            {
                return;
            }
            lock (sync)
            {
                if (!stale)
                {
                    return;
                }
                // Cleared first, so a change reported while the file is read causes another rebuild.
                stale = false;
                try
                {
                    Build(new SystemConfigurationSource().GetSection(LoggingSettings.SectionName) as LoggingSettings);
                }
                catch (Exception ex)
                {
                    Trace.TraceError("The logging configuration cannot be used, so nothing is logged: {0}", ex);
                    Build(null);
                }
            }
        }

        private void Build(LoggingSettings settings)
        {
            var newWrappers = new Dictionary<string, ReconfigurableTraceListenerWrapper>(StringComparer.Ordinal);
            var newSources = new Dictionary<string, LogSource>(StringComparer.Ordinal);
            if (settings != null)
            {
                foreach (RollingFlatFileTraceListenerData data in settings.TraceListeners)
                {
                    var inner = new RollingFlatFileTraceListener(data);
                    ReconfigurableTraceListenerWrapper wrapper;
                    if (wrappers.TryGetValue(data.Name, out wrapper))
                    {
                        wrapper.ReplaceInnerTraceListener(inner);
                    }
                    else
                    {
                        wrapper = new ReconfigurableTraceListenerWrapper(inner);
                    }
                    newWrappers.Add(data.Name, wrapper);
                }
                foreach (var sourceData in settings.TraceSources)
                {
                    // References to listeners that are not configured are skipped.
                    var listeners = sourceData.TraceListeners
                        .Where(r => newWrappers.ContainsKey(r.Name))
                        .Select(r => (TraceListener)newWrappers[r.Name])
                        .ToList();
                    newSources.Add(sourceData.Name, new LogSource(sourceData.Name, sourceData.DefaultLevel, listeners));
                }
            }
            foreach (var old in wrappers)
            {
                if (!newWrappers.ContainsKey(old.Key))
                {
                    old.Value.Dispose();
                }
            }
            wrappers = newWrappers;
            sources = new ReadOnlyDictionary<string, LogSource>(newSources);
            defaultCategory = settings == null ? null : settings.DefaultCategory;
        }
    }
}
