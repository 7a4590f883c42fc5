// Part of the stand-in for Enterprise Library Logging, written from its callers.
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Configuration
{
    /// <summary>
    /// Base of the configuration data of one trace listener.
    /// </summary>
    public abstract class TraceListenerData : NamedConfigurationData
    {
        internal TraceListenerData()
        {
            Filter = SourceLevels.All;
        }

        /// <summary>
        /// The levels whose entries the listener writes.
        /// </summary>
        public SourceLevels Filter { get; set; }
    }
}
