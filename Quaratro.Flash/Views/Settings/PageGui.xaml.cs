using System.Windows.Controls;

namespace Quaratro.Flash.Views.Settings {
	/// <summary>
	/// Interaction logic for PageGui.xaml
	/// </summary>
	public partial class PageGui : Page {

		public PageGui() {
			InitializeComponent();
		}

	}
}
