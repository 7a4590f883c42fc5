/*
 * Hands the page to its view model when loaded and stops the view model when unloaded. The three
 * device list views are exposed to it as one array.
 */
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;
using Quaratro.Flash.ViewModels.Settings.Devices;

namespace Quaratro.Flash.Views.Settings.Devices {
	/// <summary>
	/// Interaction logic for PageWirelessConfigure.xaml
	/// </summary>
	public partial class PageWirelessConfigure : Page {

		/// <summary>
		/// Order is lvwDevices1, 2, 3, filled only after InitializeComponent has created them.
		/// </summary>
		public readonly ListView[] ClvwDevices;

		public PageWirelessConfigure() {
			InitializeComponent();
			ClvwDevices = new[] {
				lvwDevices1,lvwDevices2,lvwDevices3
			};
		}
		#region events

		void Page_Loaded(object sender, RoutedEventArgs e) {
			// NavigationService is available only once the page is loaded, so the close command
			// gets it here.
			btnClose.CommandParameter = NavigationService;
			viewModel.Start(this);
		}

		void Page_Unloaded(object sender, RoutedEventArgs e) {
			viewModel.Stop();
		}

		#endregion events
	}
}
