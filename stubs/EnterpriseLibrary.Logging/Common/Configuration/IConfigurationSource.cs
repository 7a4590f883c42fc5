// Part of the stand-in for Enterprise Library Logging, written from its callers.
namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    /// <summary>
    /// A place configuration sections are read from and written to.
    /// </summary>
    public interface IConfigurationSource
    {
        /// <summary>
        /// Returns the section stored under the name, or null when there is none.
        /// </summary>
        ConfigurationSectionData GetSection(string sectionName);

        /// <summary>
        /// Stores the section under the name, replacing what was stored there.
        /// </summary>
        void Add(string sectionName, ConfigurationSectionData configurationSection);

        /// <summary>
        /// Removes the section stored under the name; nothing happens when there is none.
        /// </summary>
        void Remove(string sectionName);
    }
}
