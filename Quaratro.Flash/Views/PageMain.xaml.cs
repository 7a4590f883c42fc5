/*
 * Code-behind for the main page, linking window size, view-model lifetime and a few mouse and
 * validation quirks to the view model. On initialization the main window is sized from view-model
 * values. On load the view model starts listening and any splash window is closed. On unload the
 * view model stops listening and the current window size is written back to it. The input handlers
 * let a click on the already selected list item or checked radio button clear it, send
 * date-of-birth validation failures to the view model, and push list selections to it when an
 * expander is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Quaratro.Flash.ViewModels;
using System.Globalization;
using Quaratro.Framework.Core;

// ReSharper disable CheckNamespace
namespace Quaratro.Flash.Views
// ReSharper restore CheckNamespace
{
    public partial class PageMain
    {
        #region Construction

        public PageMain()
        {
            InitializeComponent();
        }

        #endregion

        #region Overrides

        protected override void OnInitialized(EventArgs e)
        {
            // Process window state when view is initialized.
            Application.Current.MainWindow.MinWidth = 512;
            // Only the minimum height comes from the view model; the minimum width is fixed at
            // 512.
            Application.Current.MainWindow.MinHeight = viewModel.WindowMinHeight;

            // Height is first set to NaN, which WPF treats as automatic sizing, before the stored
            // height is applied.
            Application.Current.MainWindow.Height = double.NaN;
            Application.Current.MainWindow.Height = viewModel.WindowHeight;
            Application.Current.MainWindow.Width = viewModel.WindowWidth;

            // Standard post-processing.
            base.OnInitialized(e);
        }

        #endregion Overrides

        #region Event handlers

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The finally block closes the splash window even if StartListening throws, so a
            // failed start does not leave it on screen.
            try
            {
                viewModel.StartListening();
            }
            finally
            {
                if (Main.Splash != null)
                {
                    // Close is run through the splash window's own dispatcher, on the thread that
                    // owns it.
                    Main.Splash.Dispatcher.Invoke(() => Main.Splash.Close());
                    // Clearing the static reference keeps a later load from closing the splash
                    // again.
                    Main.Splash = null;
                }
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            OnUnload();
        }

        /// <summary>
        /// Called upon program exit.
        /// </summary>
        public void OnUnload()
        {
            viewModel.StopListening();

            // Save window state.
            viewModel.WindowHeight = Application.Current.MainWindow.Height;
            viewModel.WindowWidth = Application.Current.MainWindow.Width;
        }

        private void txtDateOfBirth_Error(object sender, ValidationErrorEventArgs e)
        {
            // Only newly added errors are handled; removal events pass through untouched.
            if (e.Action == ValidationErrorEventAction.Added)
            {
                string message = string.Format(CultureInfo.InvariantCulture, "\"{0}\" is not a valid date.", txtDateOfBirth.Text);
                e.Error.ErrorContent = message;
                // The original binding exception is kept as the inner exception.
                e.Error.Exception = new QuaratroException(message, e.Error.Exception);
                // The bound property path is the key under which the view model records the
                // message.
                viewModel.SetError(((BindingExpression)e.Error.BindingInError).ParentBinding.Path.Path, message);
                // The tooltip binding is refreshed so it shows the new error text at once.
                BindingOperations.GetBindingExpression(txtDateOfBirth, ToolTipProperty).UpdateTarget();
            }
        }

        /// <summary>
        /// Clears the selection of ListBoxes upon mouse click on the selected item
        /// and refreshes the binding target of the selected index.
        /// </summary>
        private void lbo_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBox lbo = sender as ListBox;
            if (lbo != null && lbo.SelectedIndex >= 0)
                // Only process when an item is seleted
            {
                // Walks up the visual tree from the element under the mouse to the list box. A
                // click on the text inside the selected item reaches its ListBoxItem, which is
                // selected, so the selection is cleared. A click on an unselected item reaches the
                // list box without a match, and normal selection goes ahead.
                if (lbo.InputHitTest(e.MouseDevice.GetPosition(lbo))
                    is DependencyObject d)
                {
                    while (d != null && d != lbo)
                    {
                        if (d is ListBoxItem item && item.IsSelected)
                        {
                            lbo.SelectedIndex = -1;
                            // After the index is set to -1, the bound source value is read back
                            // into SelectedIndex.
                            BindingOperations.GetBindingExpression(lbo, Selector.SelectedIndexProperty).UpdateTarget();
                            // Marking the event handled stops the list box from selecting the
                            // clicked item again.
                            e.Handled = true;
                            return;
                        }

                        d = VisualTreeHelper.GetParent(d);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the selection (checked) state of radio buttons upon mouse click.
        /// </summary>
        private void rbt_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            RadioButton rbt = sender as RadioButton;
            // IsChecked is a nullable bool, so the null state counts as unchecked here.
            if (rbt != null && rbt.IsChecked == true)
            {
                rbt.IsChecked = false;
                // Handling the event keeps the default click from checking the button again.
                e.Handled = true;
            }
        }
        
        /// <summary>
        /// Triggers an update of the source property in the view model when
        /// clicking expander.
        /// </summary>
        private void expander_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Writes both lists' current SelectedIndex to their view-model sources.
            lboScales.GetBindingExpression(Selector.SelectedIndexProperty).UpdateSource();
            lboStadiometers.GetBindingExpression(Selector.SelectedIndexProperty).UpdateSource();            
        }

        #endregion Event handlers
    }
}
