using System.Windows.Input;

namespace Quaratro.Flash.ViewModels
{
	/// <summary>
	///     Used as a base class for all XXXXXCommandProperties classes
	/// </summary>
	/// <remarks>
	///     Provides <see cref="Apply" /> to <see cref="SettingsBaseCommandProperties{TViewModel}" />
	/// </remarks>
	public abstract class CommandPropertiesBase
	{
		private ICommand apply;

		public ICommand Apply
		{
			get { return apply ?? (apply = new Command(ApplyExecute)); }
		}

		protected virtual void ApplyExecute()
		{
			// No code!
		}
	}

	/// <summary>
	///     Used as a base class for all XXXXXCommandProperties classes
	/// </summary>
	/// <typeparam name="TViewModel">
	///     The type of the ViewModel.
	/// </typeparam>
	/// <remarks>
	///     Provides the generic ViewModel object to <see cref="SettingsBaseCommandProperties{TViewModel}" />
	/// </remarks>
	public class CommandProperties<TViewModel> : CommandPropertiesBase where TViewModel : ViewModel
	{
		protected readonly TViewModel ViewModel;

		protected CommandProperties(TViewModel vm)
		{
			ViewModel = vm;
		}

		private ICommand ok;

		public ICommand Ok
		{
			get { return ok ?? (ok = new Command(OkExecute)); }
		}

		/// <summary>
		/// Ok is Apply followed by leaving to the home view; an exception in Apply skips
		/// navigation.
		/// </summary>
		protected virtual void OkExecute()
		{
			ApplyExecute();
			GoHomeExecute();
		}

		private ICommand goHome;

		public ICommand GoHome
		{
			get
			{
				return goHome ?? (goHome = new Command(GoHomeExecute));
			}
		}

		protected virtual void GoHomeExecute()
		{
			ViewModel.ViewCommands.GoHome();
		}
	}
}
