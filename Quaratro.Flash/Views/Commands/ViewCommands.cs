/*
 * Carries out the view models' requests on the WPF side. Navigation goes through Main.MainFrame by
 * relative XAML addresses, window changes go through Main.MainWindow, and dialogs go through
 * MessageBox. Main.MainFrame and Main.MainWindow must therefore be set before any member is
 * called.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Quaratro.Flash.Helpers;
using Quaratro.Flash.Properties;
using Quaratro.Flash.ViewModels;
using Quaratro.Flash.Views.Settings.Devices;

namespace Quaratro.Flash.Views.Commands
{
    /// <summary>
    /// The views' side of IViewCommands, acting on the main window and its frame.
    /// </summary>
    internal class ViewCommands : IViewCommands
    {
        public bool? ShowMessageBox(Exception ex, MessageBoxKind kind = MessageBoxKind.Warning)
        {
            return MessageBox.Show(ex, kind);
        }

        public bool AskForConfirmation(ViewModel viewModel)
        {
            // On a no answer, nothing is saved and false tells the caller to stay.
            if (!MessageBox.ShowConfirmation(Resources.ViewCommands_AskForConfirmation_There_are_unsaved_changes__They_will_be_saved))
                return false;
            // A view model without CommandsBase still gets true, but nothing is applied.
            if (viewModel.CommandsBase != null)
                viewModel.CommandsBase.Apply.Execute(null);
            return true;
        }

        public void GoHome()
        {
            // The relative URI is resolved against the application, so the page is built anew on
            // each call.
            Main.MainFrame.Navigate(new Uri("Views/PageMain.xaml", UriKind.Relative));
        }

        public void GotoSettings()
        {
            Main.MainFrame.Navigate(new Uri("Views/PageSettings.xaml", UriKind.Relative));
        }

        public void GotoSettingsPassword()
        {
            Main.MainFrame.Navigate(new Uri("Views/Settings/PagePassword.xaml", UriKind.Relative));
        }

        public void CancelFromConfiguration()
        {
            // This only acts when the frame is showing PageSettings and the inner settings frame
            // has history; otherwise the call does nothing.
            var pageSettings = Main.MainFrame.Content as PageSettings;
            if (pageSettings != null && pageSettings.frmSettings.CanGoBack)
                pageSettings.frmSettings.GoBack();
        }

        public void Minimize()
        {
            Main.MainWindow.WindowState = WindowState.Minimized;
        }

        public void Display()
        {
            Main.Display();
        }

        public void CursorWait()
        {
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void CursorNormal()
        {
            // Null removes the override, so each element's own cursor shows again.
            Mouse.OverrideCursor = null;
        }

        public void NewMinHeight(ViewModel mainViewModel)
        {
            // The argument must be a MainViewModel; any other view model throws an
            // InvalidCastException on the cast.
            Main.MainWindow.MinHeight = ((MainViewModel)mainViewModel).WindowMinHeight;
        }

        /// <summary>
        /// The page must be a PageWirelessConfigure, and cell must be a valid index into its
        /// ClvwDevices.
        /// </summary>
        public void RecalculateColumnWidths(Page page, int cell)
        {
            ((PageWirelessConfigure)page).ClvwDevices[cell].RecalculateColumnWidths();
        }

        public void BlinkNotifyIcon()
        {
            Main.MainWindow.BlinkNotifyIcon();
        }

        public void ShowNotifyIconBubble()
        {
            Main.MainWindow.ShowNotifyIconBubble();
        }
    }
}
