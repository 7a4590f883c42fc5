using System.Windows.Controls;

namespace Quaratro.Flash.Views.Settings {
	/// <summary>
	/// Interaction logic for PageLogging.xaml
	/// </summary>
	public partial class PageLogging : Page {

		public PageLogging() {
			InitializeComponent();
		}

	}
}
