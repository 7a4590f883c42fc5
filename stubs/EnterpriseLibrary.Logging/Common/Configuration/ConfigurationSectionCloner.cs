// Part of the stand-in for Enterprise Library Logging, written from its callers.

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    /// <summary>
    /// Makes deep copies of sections, so edits to a copy do not reach the original.
    /// </summary>
    public class ConfigurationSectionCloner
    {
        public ConfigurationSectionData Clone(ConfigurationSectionData section)
        {
            return (ConfigurationSectionData)section.Clone();
        }
    }
}
