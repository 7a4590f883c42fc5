using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Quaratro.Flash.Controls
{
	/// <summary>
	/// Implements a PasswordTextBox, that can be used in place of a TextBox with a PasswordChar. 
	/// 
	/// On the surface, this control looks like a normal TextBox, with limited functionalyy (no multiline, styles, etc).
	/// However, the control actually wraps a PasswordBox and keeps both controls in sync insofare 
	/// as the Text Property is concerned
	/// </summary>
	public sealed class PasswordTextBox : Decorator
	{
		/// <summary>
		/// The text dependency property.
		/// </summary>
		public static readonly DependencyProperty TextProperty
			= DependencyProperty.Register(
				"Text",
				typeof(string),
				typeof(PasswordTextBox),
				new FrameworkPropertyMetadata(
					null,
					FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
					OnTextChanged,
					null,
					false,
					UpdateSourceTrigger.LostFocus));

		private readonly PasswordBox passwordBox;
		private readonly BindingExpression bindingExpressionForPasswordBox;

		/// <summary>
		/// Initializes a new instance of the <see cref="PasswordTextBox"/> class.
		/// </summary>
		public PasswordTextBox()
		{
			this.passwordBox = new PasswordBox();
			// Each keystroke updates Text, but the default trigger pushes it to a bound source
			// only on LostFocus.
			this.passwordBox.PasswordChanged += this.passwordBox_PasswordChanged;
			Child = this.passwordBox;

			//Tag property on the password box
			//has the same binding has the Text property on the Textbox
			Validation.SetErrorTemplate(this, null);
			// Binding the inner Tag gives the PasswordBox its own binding expression, so errors
			// from the outer Text binding can be shown on the visible box while the outer error
			// template stays null.
			var b = new Binding("Tag") { Source = this };
			BindingOperations.SetBinding(this.passwordBox, TagProperty, b);
			this.bindingExpressionForPasswordBox = BindingOperations.GetBindingExpression(this.passwordBox, TagProperty);
			DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(Validation.HasErrorProperty, typeof(PasswordTextBox));
			dpd.AddValueChanged(this, OnHasErrorPropertyChanged);
		}

		private void OnHasErrorPropertyChanged(object sender, EventArgs e)
		{
			// Copies every error from this control onto the inner binding, or clears them all.
			if (Validation.GetHasError(this))
			{
				foreach (var ve in Validation.GetErrors(this))
				{
					Validation.MarkInvalid(this.bindingExpressionForPasswordBox, ve);
				}
			}
			else
			{
				Validation.ClearInvalid(this.bindingExpressionForPasswordBox);
			}
		}

		private void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
		{
			Text = this.passwordBox.Password;
		}

		private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var passwordTextBox = d as PasswordTextBox;
			if (passwordTextBox != null)
			{
				// Without this comparison, setting Password raises PasswordChanged again, which
				// writes Text back.
				if (passwordTextBox.passwordBox.Password != passwordTextBox.Text)
				{
					passwordTextBox.passwordBox.Password = passwordTextBox.Text;
				}
			}
		}

		/// <summary>
		/// Gets or sets the text to be displayed by the password box.
		/// </summary>
		/// <value>The text.</value>
		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}
	}
}
