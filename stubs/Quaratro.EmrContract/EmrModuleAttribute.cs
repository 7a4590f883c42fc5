// Part of a stand-in for the EMR contract library (the contract between the Flash program and
// its EMR integration modules), written from its callers.
using System;

namespace Quaratro.EmrContract
{
    /// <summary>
    /// Marks a class as an EMR module and describes it. The host reads the name and the
    /// description as the first two constructor arguments, so they must stay first.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class EmrModuleAttribute : Attribute
    {
        /// <summary>
        /// Describes an EMR module.
        /// </summary>
        /// <param name="name">The module's name.</param>
        /// <param name="description">Its description, in the form
        /// "Protocol: X | Version 2 | Vendor: Y".</param>
        public EmrModuleAttribute(string name, string description)
        {
            Name = name;
            Description = description;
        }

        /// <summary>
        /// The module's name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The module's description, in the form "Protocol: X | Version 2 | Vendor: Y".
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// The type of the module's configuration object; the host builds it with its
        /// parameterless constructor.
        /// </summary>
        public Type ConfigurationLinkType { get; set; }
    }
}
