// Part of the stand-in for Enterprise Library Logging, written from its callers.
using System;
using System.Xml.Linq;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    /// <summary>
    /// Base of the plain data classes a configuration source hands out as sections.
    /// </summary>
    public abstract class ConfigurationSectionData : ICloneable
    {
        internal ConfigurationSectionData()
        {
        }

        /// <summary>
        /// Returns a deep copy.
        /// </summary>
        public abstract object Clone();

        /// <summary>
        /// Builds the section's XML as an element with the given name.
        /// </summary>
        internal abstract XElement ToXml(string elementName);
    }
}
