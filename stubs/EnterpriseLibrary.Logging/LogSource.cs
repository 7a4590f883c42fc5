// Part of the stand-in for Enterprise Library Logging, written from its callers.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    /// <summary>
    /// A category source of the running writer: the levels it passes on and its listeners.
    /// </summary>
    public class LogSource
    {
        internal LogSource(string name, SourceLevels level, IList<TraceListener> listeners)
        {
            Name = name;
            Level = level;
            Listeners = new ReadOnlyCollection<TraceListener>(listeners);
        }

        public IEnumerable<TraceListener> Listeners { get; private set; }

        internal string Name { get; private set; }

        internal SourceLevels Level { get; private set; }
    }
}
