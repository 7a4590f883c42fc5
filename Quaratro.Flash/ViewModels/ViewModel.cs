using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Quaratro.Flash.Helpers;
using Quaratro.Flash.Views.Commands;

namespace Quaratro.Flash.ViewModels
{
	/// <summary>
	///     Used as the base class for all xxxxViewModels classes
	/// </summary>
	/// <remarks>
	///     ViewModel exposes the presentation logic for a View. ViewModel is a specialization of the Presentation Model pattern
	///     introduced by Martin Fowler in his book Patterns of Enterprise Application Architecture.
	///     ViewModel must be designed such that it is independent from a specific UI platform. ViewModel mediates between the Model
	///     and the View.
	/// </remarks>
	/// <seealso href="http://en.wikipedia.org/wiki/Presentation_Model" />
	/// <seealso
	///     href="http://martinfowler.com/eaaDev/uiArchs.html">Patterns-of-Enterprise-Application-Architecture-Crosscutting User
	///     Interface (GUIs) Concerns</seealso>
	public abstract class ViewModel : Framework.Core.PropertyBag
	{
		/// <summary>
		///     Used to implement IsDirty
		/// </summary>
		private bool isDirty;

		/// <summary>
		///     Describes whether the <see cref="UIElement" />(s) associated with this <see cref="ViewModel" /> is/are being governed
		///     by a WPF (Blend or Designer) or Hosting Process (wpfsurrogat.exe) instance.
		/// </summary>
		private bool? isInDesignMode;

		protected ViewModel()
		{
		}

		/// <summary>
		///     Should contains all "settings commands" used by the
		///     related view ('XXXXViews.XAML')
		/// </summary>
		/// <remarks>
		///     This property navigates to the abstract <see cref="CommandPropertiesBase" /> class and this allows the user to bind
		///     to the properties within the <see cref="XXXXCommandProperties" /> class.
		/// </remarks>
		public abstract CommandPropertiesBase CommandsBase
		{
			get;
		}

		/// <summary>
		///     Gets or sets the ActiveViewModel
		/// </summary>
		/// <value>The ActiveViewModel.</value>
		public static ViewModel ActiveViewModel
		{
			get;
			private set;
		}

		private CaptionProvider captions;

		public CaptionProvider Captions
		{
			get { return captions ?? (captions = new CaptionProvider(this)); }
		}

		public static Boolean CanLeaveActiveModel()
		{
			// With no active view model there is nothing unsaved, so leaving is allowed.
			return ActiveViewModel == null || ActiveViewModel.CanLeave();
		}

		/// <summary>
		/// Gets a value whether this <see cref="ViewModel" /> is being governed by a WPF(s) (Blend or
		/// Designer) or Hosting Process (wpfsurrogat.exe) instance.
		/// </summary>
		public Boolean IsInDesignMode
		{
			get
			{
				// The design-mode default is read once and cached in the nullable field.
				if (!isInDesignMode.HasValue)
					isInDesignMode = (Boolean)
						DependencyPropertyDescriptor.FromProperty(DesignerProperties.IsInDesignModeProperty,
							typeof (FrameworkElement)).Metadata.DefaultValue;

				return isInDesignMode.Value;
			}
		}

		protected void SetActive()
		{
			ActiveViewModel = this;
		}

		/// <summary>
		/// Returns true straight away when nothing is dirty; otherwise the user's answer decides.
		/// An ApplicationException from the prompt is shown and counts as staying.
		/// </summary>
		public Boolean CanLeave()
		{
			try
			{
				// Don't ask for confirmation if there isn't anything to save
				return !IsDirty || ViewCommands.AskForConfirmation(this);
			}
			catch (ApplicationException ex)
			{
				ViewCommands.ShowMessageBox(ex);

				return false;
			}
		}

		/// <summary>
		///     The <see cref="Quaratro.Flash.Views.Commands.IViewCommands" /> object used by all <see cref="ViewModel" /> s
		/// </summary>
		public readonly IViewCommands ViewCommands = new Views.Commands.ViewCommands();

		/// <summary>
		/// Derived classes may override this to take dirtiness from their own state instead of the
		/// field.
		/// </summary>
		protected virtual Boolean IsDirty
		{
			get { return isDirty; }

			set { SetProperty(() => isDirty = value); }
		}
	}

	public abstract class ViewModel<TCommandProperties> : ViewModel
		where TCommandProperties : CommandPropertiesBase
	{
		private TCommandProperties commands;

		/// <summary>
		/// Every new typed view model becomes the static ActiveViewModel, so the most recently
		/// constructed one is what tab switching asks about.
		/// </summary>
		protected ViewModel()
		{
			SetActive();
		}

		protected abstract TCommandProperties NewCommandProperties { get; }

		/// <summary>
		///     Should contains all "settings commands" used by the
		///     related view ('XXXXViews.XAML')
		/// </summary>
		/// <remarks>
		///     This property navigates to the abstract <see cref="CommandPropertiesBase" /> class and this allows the user to bind
		///     to the properties within the <see cref="XXXXCommandProperties" /> class.
		/// </remarks>
		public TCommandProperties Commands
		{
			// Command properties are created lazily on first access and then reused.
			get { return commands ?? (commands = NewCommandProperties); }
		}

		/// <summary>
		/// The same command properties as Commands, created on first access by either.
		/// </summary>
		public override CommandPropertiesBase CommandsBase
		{
			get { return Commands; }
		}
	}
}
