using System.Windows.Input;
using Quaratro.Flash.Helpers;
using Quaratro.Framework.Core;

namespace Quaratro.Flash.ViewModels.Settings
{
	/// <summary>
	///     Used for holding settings related commands for all settings related views when the settings are to be applied and
	///     saved using a separate Ok button
	/// </summary>
	/// <typeparam name="TViewModel">
	///     the type of the ViewModel.
	/// </typeparam>
	public class SettingsBaseCommandProperties<TViewModel> : CommandProperties<TViewModel>
		where TViewModel : ViewModel
	{
		public SettingsBaseCommandProperties(TViewModel vm)
			: base(vm)
		{
		}

		private ICommand help;

		public ICommand Help
		{
			get { return help ?? (help = new Command(helpExecute)); }
		}

		/// <summary>
		/// Opens the help topic "Admin" from the main program folder.
		/// </summary>
		private static void helpExecute()
		{
			Utilities.ShowHelp(Main.MainFolder, "Admin");
		}
	}
}
