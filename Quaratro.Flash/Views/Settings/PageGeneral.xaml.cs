/*
 * Passes the page's NavigationService to the configure button's command once loaded, and forwards
 * drag-and-drop on the grid to the view model.
 */
using System.Windows;
using System.Windows.Controls;
using Quaratro.Flash.ViewModels.Settings;

namespace Quaratro.Flash.Views.Settings {
	/// <summary>
	/// Interaction logic for PageGeneral.xaml
	/// </summary>
	public partial class PageGeneral : Page {

		public PageGeneral() {
			InitializeComponent();
		}

		private void Page_Loaded(object sender, RoutedEventArgs e) {
			btnConfigure.CommandParameter = NavigationService;
		}

		private void Grid_DragDrop(object sender, DragEventArgs e) {
			viewModel.DragDrop(e);
		}

	}
}
