// Part of a stand-in for the EMR contract library (the contract between the Flash program and
// its EMR integration modules), written from its callers.
using System;

namespace Quaratro.EmrContract
{
    /// <summary>
    /// Helpers on <see cref="IModule"/>.
    /// </summary>
    public static class ModuleExtensions
    {
        /// <summary>
        /// The <see cref="EmrModuleAttribute"/> on the module's own class, or null when the class
        /// has none.
        /// </summary>
        public static EmrModuleAttribute GetEmrInterfaceAttribute(this IModule module)
        {
            return (EmrModuleAttribute)Attribute.GetCustomAttribute(
                module.GetType(), typeof(EmrModuleAttribute), false);
        }
    }
}
