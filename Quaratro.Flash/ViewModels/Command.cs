using System;
using System.Globalization;
using System.Windows.Input;

namespace Quaratro.Flash.ViewModels
{
	/// <summary>
	///     A command that runs an action, only while the optional condition holds.
	/// </summary>
	public class Command : ICommand
	{
		private readonly Action execute;
		private readonly Func<bool> canExecute;

		public Command(Action execute, Func<bool> canExecute = null)
		{
			this.execute = execute;
			this.canExecute = canExecute;
		}

		public event EventHandler CanExecuteChanged;

		public bool CanExecute(object parameter)
		{
			return canExecute == null || canExecute();
		}

		public void Execute(object parameter)
		{
			if (CanExecute(parameter))
				execute();
		}

		/// <summary>
		///     Tells the bound controls to ask CanExecute again.
		/// </summary>
		public void OnCanExecuteChanged()
		{
			var handler = CanExecuteChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}
	}

	/// <summary>
	///     A command that hands its parameter on to the action: an object of the type as it is,
	///     a text written in XAML converted to the type. It can always run.
	/// </summary>
	public class Command<T> : ICommand
	{
		private readonly Action<T> execute;

		public Command(Action<T> execute)
		{
			this.execute = execute;
		}

		public event EventHandler CanExecuteChanged
		{
			add { }
			remove { }
		}

		public bool CanExecute(object parameter)
		{
			return true;
		}

		public void Execute(object parameter)
		{
			execute(parameter == null ? default(T)
				: parameter is T ? (T)parameter
				: (T)Convert.ChangeType(parameter, typeof(T), CultureInfo.InvariantCulture));
		}
	}
}
