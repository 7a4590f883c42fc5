/*
 * Holds a status message in a Text property that binds two-way by default, starts with placeholder
 * text, and clears the message when the left mouse button is released over the control.
 */
using System.Windows;
using System.Windows.Controls;

namespace Quaratro.Flash.Controls
{
	public class StatusTextBox : Control
	{
		public StatusTextBox() : base()
		{
			Text = "Status text goes here";
		}

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}
		public static readonly DependencyProperty TextProperty =
				DependencyProperty.Register("Text", typeof(string), typeof(StatusTextBox),
				new FrameworkPropertyMetadata
				{
					BindsTwoWayByDefault = true
				});
		protected override void  OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);
			// With a two-way binding, clearing Text here also clears the bound source's message.
			Text = "";
		}
	}
}
