/*
 * Settings page code-behind that moves focus into its content on load and focuses clicked buttons.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Quaratro.Flash.Views.Settings
{
    /// <summary>
    /// Interaction logic for PagePassword.xaml
    /// </summary>
    public partial class PagePassword : Page
    {
        public PagePassword()
        {
            InitializeComponent();
        }

        private void QuaratroPanel_Loaded(object sender, RoutedEventArgs e)
        {
            MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ((Button)sender).Focus();
        }
    }
}
