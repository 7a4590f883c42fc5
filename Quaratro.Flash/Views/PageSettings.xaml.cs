/*
 * Code-behind for the settings page, whose toggle buttons act as tabs. Choosing a tab first asks
 * the active view model whether it can be left, then unchecks the other toggles and loads the
 * matching settings page into the frame. Clicking the tab already shown keeps it checked.
 */
#pragma warning disable 1591
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using Quaratro.Flash.ViewModels;

namespace Quaratro.Flash.Views
{
	/// <summary>
	/// Interaction logic for PageSettings.xaml
	/// </summary>
	public partial class PageSettings
	{
		public PageSettings()
		{
			InitializeComponent();
		}

		private void btnTab_Click(object sender, RoutedEventArgs e)
		{
			var btn = (ToggleButton)sender;

			if (btn.IsChecked == true)
			{
				if (ViewModel.ActiveViewModel != null && !ViewModel.ActiveViewModel.CanLeave())
				{
					btn.IsChecked = false;

					return;
				}

				var stackPanel = btn.Parent as System.Windows.Controls.StackPanel;

				if (stackPanel != null)
				{
					var otherButtons =
						from b in stackPanel.Children.Cast<System.Windows.Controls.Control>()
						where b is ToggleButton && (b != sender)
						select (ToggleButton)b;

					foreach (var b in otherButtons)
						b.IsChecked = false;
				}

				// The page name is the button name minus its first three characters; e.g.
				// "btnLogging" loads "Views/Settings/PageLogging.xaml".
				frmSettings.NavigationService.Navigate(new Uri(String.Format(CultureInfo.InvariantCulture, "Views/Settings/Page{0}.xaml", btn.Name.Substring(3)), UriKind.Relative));
			}
			else
				btn.IsChecked = true;
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			Application.Current.MainWindow.MinHeight = 603;
			Application.Current.MainWindow.MinWidth = 512;
		}
	}
}
