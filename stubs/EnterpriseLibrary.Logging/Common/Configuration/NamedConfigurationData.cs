// Part of the stand-in for Enterprise Library Logging, written from its callers.
using System;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    /// <summary>
    /// Base of configuration data that is kept in a collection by its name.
    /// </summary>
    public abstract class NamedConfigurationData : ICloneable
    {
        internal NamedConfigurationData()
        {
        }

        public string Name { get; set; }

        /// <summary>
        /// Returns a deep copy.
        /// </summary>
        public abstract object Clone();
    }
}
