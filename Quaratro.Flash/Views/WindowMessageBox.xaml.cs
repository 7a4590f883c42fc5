/*
 * Custom message dialog whose title, icon and buttons are chosen by a message kind. The message is
 * shown either as plain text or as XAML inline markup parsed into a Span, falling back to plain
 * text if parsing fails. OK and Cancel set DialogResult and hide the window. The title area drags
 * the window. A right-click on the message copies its text and shows a confirming tooltip.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using Quaratro.Flash.Properties;
using System.Windows.Controls;
using Quaratro.Framework.Logging;
using System.Windows.Media.Imaging;
using System;
using System.Globalization;
using System.Windows.Documents;

namespace Quaratro.Flash.Views
{
    public partial class WindowMessageBox
    {
        #region Members

        /// <summary>
        /// Shared by the right-click handler, which creates it, and the button handler, which
        /// closes it before hiding.
        /// </summary>
        private ToolTip toolTip;

        #endregion

        #region Construction

        /// <param name="isUsingRichText">
        /// Set to true for enriched content of the argument <paramref name="s"/> (as opposed to simple text).
        /// </param>
        public WindowMessageBox(string s, MessageBoxKind kind, bool isUsingRichText)
        {
            InitializeComponent();

            string title = Application.Current.MainWindow.Title;

            // Warning, the kind used by the one-argument constructor, has no case here, so it
            // keeps the plain main-window title and sets no image in this switch.
            switch (kind)
            {
                case MessageBoxKind.Fatal:
                {
                    title = Properties.Resources.WindowMessageBox_WindowMessageBox_Unrecoverable_Problem + title;
                    // For s = "Disk full" the message becomes the unrecoverable prefix, a blank
                    // line, then "Disk full".
                    s = string.Format("{0}\n\n{1}", Properties.Resources.WindowMessageBox_WindowMessageBox_UnrecoverableTextPrefix, s);
                    image.Source = new BitmapImage(new Uri("/Quaratro.Flash;component/Resources/Error.png", UriKind.Relative));
                    break;
                }
                case MessageBoxKind.Confirmation:
                {
                    btnCancel.Visibility = Visibility.Visible;
                    image.Source = new BitmapImage(new Uri("/Quaratro.Flash;component/Resources/Info.png", UriKind.Relative));
                    break;
                }
                case MessageBoxKind.Information:
                {
                    image.Source = new BitmapImage(new Uri("/Quaratro.Flash;component/Resources/Info.png", UriKind.Relative));
                    break;
                }
                case MessageBoxKind.Retry:
                {
                    // In Retry mode OK is relabelled, so a true DialogResult means retry.
                    btnOk.Content = Properties.Resources.Retry;
                    btnCancel.Visibility = Visibility.Visible;
                    break;
                }
            }

            // Parent to main window if loaded. Otherwise the message box will appear
            // behind various other windows.
            if (Application.Current.MainWindow.IsLoaded)
            {
                Owner = Application.Current.MainWindow;
            }

            lblTitle.Content = title;
            if (isUsingRichText)
            {
                try
                {
                    // The text is wrapped in a Span declaring the WPF presentation namespace, so
                    // inline tags parse without their own xmlns. For example, "Press
                    // <Bold>OK</Bold>" becomes a span with a bold run. The text must be
                    // well-formed XAML inline content.
                    var span =
                        XamlReader.Parse(string.Format(CultureInfo.InvariantCulture,
                            "<Span xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">{0}</Span>", s)) as Span;
                    if (span != null)
                    {
                        Message.Inlines.Add(span);
                    }
                }
                catch
                    (Exception e)
                {
                    // On a parse failure the error is logged and the raw string, tags included, is
                    // shown as plain text.
                    Log.Error(e);
                    if (Message != null)
                    {
                        Message.Text = s;
                    }
                }
            }
            else
            {
                if (Message != null)
                {
                    Message.Text = s;
                }
            }

        }

        public WindowMessageBox(string s)
            : this(s, MessageBoxKind.Warning, false)
        {
        }

        private void btnOkCancel_Click(object sender, RoutedEventArgs e)
        {
            if (toolTip != null)
            {
                toolTip.IsOpen = false;
            }
            // DialogResult is true only for the OK (or Retry) button, false for Cancel.
            DialogResult = sender == btnOk;
            Hide();
        }

        private void Title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Dragging works only with the left button held; other buttons are ignored.
                DragMove();
            }
        }

        private void Message_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.RightButton == MouseButtonState.Pressed)
            {
                // Right-click copies the message's Text to the clipboard.
                Clipboard.SetText(Message.Text);

                // A new tooltip replaces the old one on each right-click, which is closed first. It
                // is kept in a field so the buttons can close it.
                if (toolTip != null)
                {
                    toolTip.IsOpen = false;
                }
                toolTip = new ToolTip
                {
                    Content = Properties.Resources.WindowMessageBox_Message_MouseDown_The_text_has_been_copied_to_the_clipboard
                };
                
                // The tooltip is attached to the message and opened at once, without waiting for a
                // hover.
                Message.ToolTip = toolTip;
                toolTip.IsOpen = true;
            }
        }

        #endregion
    }
}
