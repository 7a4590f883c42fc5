// Part of the stand-in for Enterprise Library Logging, written from its callers.
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Configuration
{
    /// <summary>
    /// Names a listener a category source writes to.
    /// </summary>
    public class TraceListenerReferenceData : NamedConfigurationData
    {
        public TraceListenerReferenceData(string name)
        {
            Name = name;
        }

        public override object Clone()
        {
            return MemberwiseClone();
        }
    }
}
