using System.Windows;

namespace Quaratro.Flash.Views
{
    /// <summary>
    /// Interaction logic for Splash.xaml
    /// </summary>
    public partial class Splash : Window
    {
        /// <summary>
        /// Window shown during startup; its image and labels are declared in Splash.xaml and have
        /// no code behind them.
        /// </summary>
        public Splash()
        {
            this.InitializeComponent();
        }
    }
}
