using Quaratro.Flash.EmrInterface;
using Quaratro.Framework.Core;

namespace Quaratro.Flash.ViewModels.Settings.General
{
	/// <summary>
	/// Edits a module's configuration, the data of the module's persistor, on the generic page.
	/// </summary>
	internal class GenericConfigurationViewModel : ConfigurationViewModelBase
	{
		private IPersistor persistor;
		private PropertyBag configuration;

		public PropertyBag Configuration
		{
			get { return configuration; }
			private set { SetProperty(() => configuration = value); }
		}

		public void Load(IPersistor persistor, ModuleDescriptor moduleDescriptor)
		{
			this.persistor = persistor;
			ModuleDescriptor = moduleDescriptor;
			Configuration = persistor.Data;
		}

		/// <summary>
		/// Writes the configuration when none of its values was refused.
		/// </summary>
		public override void ApplyExecute()
		{
			Configuration.CheckErrors();
			persistor.Write();
		}
	}
}
