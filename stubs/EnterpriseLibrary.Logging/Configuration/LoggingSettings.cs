// Part of the stand-in for Enterprise Library Logging, written from its callers.
using System.Xml.Linq;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Configuration
{
    /// <summary>
    /// The logging section: its listeners and the category sources that route entries to them.
    /// </summary>
    public class LoggingSettings : ConfigurationSectionData
    {
        /// <summary>
        /// The element name the section is stored under.
        /// </summary>
        internal const string SectionName = "loggingConfiguration";

        public LoggingSettings(string name)
        {
            Name = name;
            TracingEnabled = true;
            TraceListeners = new NamedDataCollection<TraceListenerData>();
            TraceSources = new NamedDataCollection<TraceSourceData>();
        }

        /// <summary>
        /// The section's name attribute.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Kept so it round-trips through the file; the stand-in has no activity tracing.
        /// </summary>
        public bool TracingEnabled { get; set; }

        /// <summary>
        /// The category an entry written without a category goes to.
        /// </summary>
        public string DefaultCategory { get; set; }

        public NamedDataCollection<TraceListenerData> TraceListeners { get; private set; }

        /// <summary>
        /// The category sources, stored as categorySources.
        /// </summary>
        public NamedDataCollection<TraceSourceData> TraceSources { get; private set; }

        public override object Clone()
        {
            var copy = (LoggingSettings)MemberwiseClone();
            copy.TraceListeners = (NamedDataCollection<TraceListenerData>)TraceListeners.Clone();
            copy.TraceSources = (NamedDataCollection<TraceSourceData>)TraceSources.Clone();
            return copy;
        }

        internal override XElement ToXml(string elementName)
        {
            return LoggingSettingsXml.Write(this, elementName);
        }
    }
}
