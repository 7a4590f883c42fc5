/*
 * Base for configuration view models that each supply ApplyExecute and a module descriptor;
 * reading NewCommandProperties returns a new ConfigurationCommandProperties for this instance
 * every time.
 */
#region Using Directives

using Quaratro.Flash.EmrInterface;

#endregion Using Directives

namespace Quaratro.Flash.ViewModels
{
	public abstract class ConfigurationViewModelBase : ViewModel<ConfigurationCommandProperties>
	{
		public ModuleDescriptor ModuleDescriptor { get; protected set; }
		public abstract void ApplyExecute();

		protected override ConfigurationCommandProperties NewCommandProperties
		{
			get
			{
				return new ConfigurationCommandProperties(this);
			}
		}
	}
}
