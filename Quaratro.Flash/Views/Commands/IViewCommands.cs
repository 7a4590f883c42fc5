using System;
using System.Windows.Controls;
using Quaratro.Flash.ViewModels;

namespace Quaratro.Flash.Views.Commands
{
    /// <summary>
    /// What a view model asks of the views: dialogs, navigation and the main window.
    /// </summary>
    public interface IViewCommands
    {
        /// <summary>
        /// Shows the exception's message; returns the dialog's result.
        /// </summary>
        bool? ShowMessageBox(Exception ex, MessageBoxKind kind = MessageBoxKind.Warning);

        /// <summary>
        /// Tells the user that the unsaved changes of the view model will be saved; on yes its
        /// Apply runs and true is returned.
        /// </summary>
        bool AskForConfirmation(ViewModel viewModel);

        void GoHome();

        void GotoSettings();

        void GotoSettingsPassword();

        /// <summary>
        /// Leaves a module's configuration page back to the general settings.
        /// </summary>
        void CancelFromConfiguration();

        void Minimize();

        void Display();

        void CursorWait();

        void CursorNormal();

        /// <summary>
        /// Sets the main window's minimum height from the main view model.
        /// </summary>
        void NewMinHeight(ViewModel mainViewModel);

        /// <summary>
        /// Recalculates the column widths of the device list of one cell on the wireless page.
        /// </summary>
        void RecalculateColumnWidths(Page page, int cell);

        void BlinkNotifyIcon();

        void ShowNotifyIconBubble();
    }
}
