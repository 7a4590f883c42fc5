// Part of the stand-in for Enterprise Library Logging, written from its callers.
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Configuration
{
    /// <summary>
    /// Configuration data of one category source: its level and the listeners it writes to.
    /// </summary>
    public class TraceSourceData : NamedConfigurationData
    {
        public TraceSourceData(string name, SourceLevels defaultLevel)
        {
            Name = name;
            DefaultLevel = defaultLevel;
            TraceListeners = new NamedDataCollection<TraceListenerReferenceData>();
        }

        /// <summary>
        /// The levels the source passes on, stored as switchValue.
        /// </summary>
        public SourceLevels DefaultLevel { get; set; }

        public NamedDataCollection<TraceListenerReferenceData> TraceListeners { get; private set; }

        public override object Clone()
        {
            var copy = (TraceSourceData)MemberwiseClone();
            copy.TraceListeners = (NamedDataCollection<TraceListenerReferenceData>)TraceListeners.Clone();
            return copy;
        }
    }
}
