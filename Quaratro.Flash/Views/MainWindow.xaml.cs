/*
 * Main application window: it adds an About entry to the system menu and answers its WM_SYSCOMMAND
 * through a window hook. When minimized it can hide behind a tray NotifyIcon. DisplayEvent follows
 * whether the window is on screen: Window_StateChanged resets it on minimize and sets it on
 * restore, and Display and Window_Closing also set it. Start state, size and taskbar behavior come
 * from the settings engine, and the constructor sets up the window only for the singleton
 * instance.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Quaratro.EmrContract;

namespace Quaratro.Flash.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// MF_BYPOSITION makes InsertMenu's position argument a zero-based index.
        /// </summary>
        const int WM_SYSCOMMAND = 0x112;
        const int MF_SEPARATOR = 0x800;
        const int MF_BYPOSITION = 0x400;

        private System.Windows.Forms.NotifyIcon notifyIcon;

        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        [DllImport("user32.dll")]
        private static extern bool InsertMenu(IntPtr hMenu, Int32 wPosition, Int32 wFlags, Int32 wIdNewItem, string lpNewItem);

        /// <summary>
        /// A new helper is created on each access; the handle is zero until the native window
        /// exists, so it is used from Loaded onwards.
        /// </summary>
        private IntPtr Handle
        {
            get
            {
                return new WindowInteropHelper(this).Handle;
            }
        }

        /// <summary>
        /// Command id passed to InsertMenu; Windows returns it in wParam of WM_SYSCOMMAND when the
        /// entry is chosen.
        /// </summary>
        const int aboutId = 1000;

        /// <summary>
        /// Hook added in Window_Loaded. Only the About command is handled; other messages return
        /// zero with handled left false, so WPF processes them.
        /// </summary>
        private static IntPtr wndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_SYSCOMMAND)
            {
                int id = wParam.ToInt32();
                if (id == aboutId) // about box
                {
                    var module = Main.ModuleEngine.Module;
                    var emrInterface = module?.GetEmrInterfaceAttribute();

                    // Labels inside the interface description are replaced with localized
                    // resources; "-" is shown when there is no module or no interface attribute.
                    MessageBox.Show(String.Format(System.Globalization.CultureInfo.InvariantCulture, Quaratro.Flash.Properties.Resources.MainWindow_wndProc_AboutFormat,
                        getAssemblyVersionString(System.Reflection.Assembly.GetExecutingAssembly()),
                        emrInterface == null ? "-" : emrInterface.Name,
                        emrInterface == null ? "-" : emrInterface.Description
                            .Replace("Protocol: ", Properties.Resources.Protocol + ": ")
                            .Replace("| Version ", "| " + Properties.Resources.Version + " ")
                            .Replace("| Vendor: ", "| " + Properties.Resources.Vendor + ": "),
                        module == null ? "-" : getAssemblyVersionString(module.GetType().Assembly)),
                        MessageBoxKind.Information, true);
                    handled = true;
                }
            }
            return IntPtr.Zero;
        }
 
        private static string getAssemblyVersionString(System.Reflection.Assembly assembly)
        {
            string mainVersion = assembly.GetName().Version.ToString();
            System.Diagnostics.FileVersionInfo fileInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly.Location);
            string fileVersion = fileInfo.FileVersion;
            return mainVersion == fileVersion ? mainVersion : string.Format("{0} ({1})", mainVersion, fileVersion);
        }

        /// <summary>
        /// As an AutoResetEvent, each Set releases at most one waiting thread.
        /// </summary>
        internal readonly System.Threading.AutoResetEvent DisplayEvent = new System.Threading.AutoResetEvent(false);

        /// <summary>
        /// Initializes a new instance of the <see cref="T:MainWindow"/> class.
        /// </summary>
        public MainWindow()
        {
            // Other instances skip all setup, including InitializeComponent.
            if (Main.IsSingletonInstance)
            {
                InitializeComponent();
                Application.Current.MainWindow = this;
                // The "minimized" command-line parameter starts the window minimized; the taskbar
                // button is hidden then unless the settings keep it.
                bool isStartMinimized = Main.GetCommandLineParameter("minimized") != null;
                ShowInTaskbar = !isStartMinimized || Flash.Settings.SettingsEngine.Settings.IsShowInTaskbarWhenMinimized;
                Width = Flash.Settings.SettingsEngine.Settings.WindowWidth;
                Height = Flash.Settings.SettingsEngine.Settings.WindowHeight;
                if (isStartMinimized)
                {
                    WindowState = WindowState.Minimized;
                    // Runs the minimize handling directly so the window can start hidden with the
                    // tray icon; the handler ignores sender.
                    Window_StateChanged(null, EventArgs.Empty);
                }
                Main.MainWindow = this;
                Main.MainFrame = frmMain;
                Main.ModuleEngine = Flash.Settings.SettingsEngine.Settings.ModuleEngine;
            }
        }

        /// <summary>
        /// Handles the Loaded event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Adds a separator and the About entry at positions 5 and 6 of the system menu.
            IntPtr systemMenu = GetSystemMenu(Handle, false);
            InsertMenu(systemMenu, 5, MF_BYPOSITION | MF_SEPARATOR, 0, string.Empty); // Insert separator
            InsertMenu(systemMenu, 6, MF_BYPOSITION, aboutId, Quaratro.Flash.Properties.Resources.MainWindow_Window_Loaded_About___);
            HwndSource source = HwndSource.FromHwnd(Handle);
            if (source != null)
            {
                source.AddHook(wndProc);
            }
            // A PatientId command-line parameter pre-fills the main page's patient field.
            var content = frmMain.Content as PageMain;
            if (content != null)
            {
                string patientId;
                if ((patientId = Main.GetCommandLineParameter("PatientId")) != null)
                {
                    content.txtPatientId.Text = patientId;
                }
            }
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // Minimizing removes the taskbar button unless the settings keep it; in that case the
            // window is hidden and the tray icon takes its place.
            ShowInTaskbar = WindowState != WindowState.Minimized || Flash.Settings.SettingsEngine.Settings.IsShowInTaskbarWhenMinimized;
            if (WindowState == WindowState.Minimized)
            {
                DisplayEvent.Reset();
                if (!ShowInTaskbar)
                {
                    Visibility = System.Windows.Visibility.Hidden;
                    // The icon and its handlers are created once and reused on later minimizes;
                    // Display hides the icon again.
                    if (notifyIcon == null)
                    {
                        notifyIcon = new System.Windows.Forms.NotifyIcon();
                        notifyIcon.Icon = Quaratro.Flash.Properties.Resources.NotifyIcon;
                        notifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(notifyIcon_MouseDoubleClick);
                        notifyIcon.BalloonTipClicked += new EventHandler(notifyIcon_BalloonTipClicked);
                        notifyIcon.ContextMenu = new System.Windows.Forms.ContextMenu(new System.Windows.Forms.MenuItem[] { 
                            new System.Windows.Forms.MenuItem("Open", new EventHandler(mnuOpen_Click)),
                            new System.Windows.Forms.MenuItem("Exit", new EventHandler(mnuExit_Click)) 
                        });
                    }
                    notifyIcon.Visible = true;
                }
            }
            else
            {
                // Restored, also from the taskbar button, so waiting threads resume.
                DisplayEvent.Set();
            }
        }

        private void mnuOpen_Click(object sender, EventArgs e)
        {
            this.Display();
        }

        private void mnuExit_Click(object sender, EventArgs e)
        {
            // Goes through Window_Closing, which can cancel.
            Close();
        }

        private void notifyIcon_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Display();
        }

        private void notifyIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            Display();
        }

        public void Display()
        {
            // Showing, hiding the tray icon, restoring and activating bring the window back from
            // either the tray or the taskbar.
            ShowInTaskbar = true;
            if (!IsVisible)
            {
                Show();
            }
            if (notifyIcon != null)
            {
                notifyIcon.Visible = false;
            }
            WindowState = WindowState.Normal;
            this.Activate();
            // Set last as well, as StateChanged signals only a change of state. A waiting thread's
            // dialog is shown through this thread, so only once the window is shown and active.
            DisplayEvent.Set();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing needs the active view model to allow leaving and the user to confirm;
            // otherwise it is cancelled.
            if (Quaratro.Flash.ViewModels.ViewModel.CanLeaveActiveModel())
            {
                if (WindowState == WindowState.Minimized)
                {
                    // A minimized window sets DisplayEvent before the confirmation dialog,
                    // releasing a waiting thread.
                    DisplayEvent.Set();
                }
                if (MessageBox.ShowConfirmation(Quaratro.Flash.Properties.Resources.MainWindow_Window_Closing_The_application_will_be_closed_))
                {
                    var page = frmMain.Content as PageMain;
                    if (page != null)
                    {
                        page.OnUnload();
                    }
                    if (notifyIcon != null)
                    {
                        // Hides the tray icon as the window closes.
                        notifyIcon.Visible = false;
                    }
                    return;
                }
            }
            e.Cancel = true;
        }

        internal void BlinkNotifyIcon()
        {
            // Shows the blink icon for 400 ms while blocking the calling thread; does nothing
            // until the tray icon exists.
            if (notifyIcon != null)
            {
                notifyIcon.Icon = Quaratro.Flash.Properties.Resources.NotifyIconBlink;
                System.Threading.Thread.Sleep(400);
                notifyIcon.Icon = Quaratro.Flash.Properties.Resources.NotifyIcon;
            }
        }

        public void ShowNotifyIconBubble()
        {
            // Shows an error balloon with a 20000 ms timeout; clicking it calls Display through
            // BalloonTipClicked.
            if (notifyIcon != null)
            {
                notifyIcon.BalloonTipTitle = Properties.Resources.MainWindow_ShowNotifyIconBubble_An_error_occured;
                notifyIcon.BalloonTipText = Properties.Resources.MainWindow_ShowNotifyIconBubble_Click_here_for_more_information;
                notifyIcon.ShowBalloonTip(20000);
            }
        }
    }
}
