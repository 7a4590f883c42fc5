/*
 * Runs as an installer custom action that makes sure a shared settings folder under the all-users
 * application data path, its GDT-Transfer subfolder and a Log folder under the install target
 * exist. It then grants the world group Modify rights on the settings folder, the Log folder and
 * the logging.config file inside it. Install creates the folders before it calls setPermissions,
 * so the rights are only applied to folders that are already there. Every path is rebuilt on each
 * property read, and the target folder comes from the installer context parameter "targ".
 */
namespace Quaratro.Flash.SetupActions 
{
    using System.Collections;
    using System.ComponentModel;
    using System.Configuration.Install;
    using System.IO;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Text;
    using System.Windows.Forms;
    using System;
    using System.Globalization;

    /// <summary>
    /// This is a custom action for Flash
    /// It is necessary to create the needed folder structure!
    /// </summary>
    [RunInstaller(true)]
    public class SetFolderPermissionsAction : Installer, IDisposable
    {
        #region Override Methods

        /// <see cref="Installer.Install"/>.
        public override void Install(IDictionary stateSaver)
        {
            // The base installer does its own work before any folder is touched.
            base.Install(stateSaver);

            // GdtTransferFolder lies inside this folder, and CreateDirectory also creates missing
            // parents, so the order of these two checks does not matter.
            if(!Directory.Exists(QuaratroFlashSettingsFolder))
            {
                createFolderQuaratroFlash();
            }

            if (!Directory.Exists(GdtTransferFolder))
            {
                createFolderGdtTransfer();
            }

            // No separator is added before "Log", so this expects the target parameter to end in a
            // backslash. For example, "C:\App\" gives "C:\App\Log".
            if (!Directory.Exists(QuaratroFlashLogFolder))
            {
                Directory.CreateDirectory(QuaratroFlashLogFolder);
            }

            // Runs last, once all folders have been created.
            setPermissions();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Set the security permission correctly!
        /// </summary>
        private void setPermissions()
        {
            CultureInfo currentCulture = CultureInfo.CurrentUICulture;
            // The message starts as the formatted "could not set" text with the settings path, and
            // each failure branch appends its reason before showing it.
            StringBuilder sb = new StringBuilder(string.Format(currentCulture, Resources.CouldNotSetPermissions, QuaratroFlashSettingsFolder));
            try
            {
                // Checked again here. If the folder is missing, the user is told and no access
                // rules are changed.
                if (!Directory.Exists(QuaratroFlashSettingsFolder))
                {
                    sb.Append(Resources.FolderDoesNotExist);
                    MessageBox.Show(sb.ToString(), Resources.Information, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                }
                else
                {

                    // quaratro\Flash
                    DirectoryInfo dInfo = new DirectoryInfo(QuaratroFlashSettingsFolder);
                    DirectorySecurity dSecurity = dInfo.GetAccessControl();
                    FileSystemAccessRule accessRule = new FileSystemAccessRule(EveryoneAccount,
                        FileSystemRights.Modify,
                        AccessControlType.Allow);
                    // AddAccessRule only changes the in-memory copy of the ACL, which is merged
                    // with the existing entries. Nothing reaches disk until SetAccessControl is
                    // called.
                    dSecurity.AddAccessRule(accessRule);


                    dInfo.SetAccessControl(dSecurity);

                    // logs
                    dInfo = new DirectoryInfo(QuaratroFlashApplicationFolder + @"\Log");
                    // The Log folder and logging.config get the same Modify rule through the same
                    // read, add and write steps.
                    dSecurity = dInfo.GetAccessControl();
                    accessRule = new FileSystemAccessRule(EveryoneAccount,
                        FileSystemRights.Modify,
                        AccessControlType.Allow);
                    dSecurity.AddAccessRule(accessRule);

                    dInfo.SetAccessControl(dSecurity);

                    // logging.config
                    FileInfo fInfo = new FileInfo(QuaratroFlashApplicationFolder + @"\Log\logging.config");
                    FileSecurity fSecurity = fInfo.GetAccessControl();
                    accessRule = new FileSystemAccessRule(EveryoneAccount,
                        FileSystemRights.Modify,
                        AccessControlType.Allow);
                    fSecurity.AddAccessRule(accessRule);
                    fInfo.SetAccessControl(fSecurity);
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Only a lack of rights is caught. The exception is swallowed after the message,
                // so the install itself goes on. Any other exception propagates to the installer.
                sb.Append(Resources.NeedAdminPrivileges);
                MessageBox.Show(sb.ToString(), Resources.Information, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }
        }

        /// <summary>
        /// Resolves the well-known world SID to its account name in the system's language, so the
        /// rule also works where that group has a non-English name.
        /// </summary>
        private static string EveryoneAccount
        {
            get
            {
                SecurityIdentifier sid = new SecurityIdentifier(
                    WellKnownSidType.WorldSid, null);

                // Get the localized account name
                NTAccount acct = sid.Translate(typeof(NTAccount)) as NTAccount;

                if (acct != null)
                {
                    return acct.ToString();
                }
                else
                {
                    // Reached when Translate does not give an NTAccount, because the as-cast then
                    // yields null.
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// create the quaratro\Flash folder
        /// </summary>
        private static void createFolderQuaratroFlash()
        {
            Directory.CreateDirectory(QuaratroFlashSettingsFolder);
        }

        /// <summary>
        /// create the GDT transfer folder 
        /// </summary>
        private static void createFolderGdtTransfer()
        {
            Directory.CreateDirectory(GdtTransferFolder);
        }
        #endregion

        #region Properties

        private string QuaratroFlashApplicationFolder
        {
            get
            {
                // Read from the installer context on each call, so it only has a value while the
                // installer runs with that parameter set.
                return Context.Parameters["targ"];
            }
        }

        /// <summary>
        /// Returns the appdata folder of all users
        /// </summary>
        private static string CommonApplicationDataFolder
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            }
        }

        /// <summary>
        /// Logdata folder
        /// </summary>
        private string QuaratroFlashLogFolder
        {
            get
            {
                return QuaratroFlashApplicationFolder + "Log";
            }
        }

        /// <summary>
        /// quaratro\Flash folder in the appdata-folder
        /// </summary>
        private static string QuaratroFlashSettingsFolder
        {
            get
            {
                // For example, "C:\ProgramData" becomes "C:\ProgramData\quaratro\Flash".
                StringBuilder sb = new StringBuilder(CommonApplicationDataFolder).Append("\\").Append("quaratro\\Flash");
                return sb.ToString();
            }
        }

        private static string GdtTransferFolder
        {
            get
            {
                // Builds the same base path as the settings folder, with GDT-Transfer appended.
                StringBuilder sb = new StringBuilder(CommonApplicationDataFolder).Append("\\").Append(@"quaratro\Flash\GDT-Transfer");
                return sb.ToString();
            }
        }
        #endregion

        #region IDisposable Members

        /// <see cref="System.IDisposable"/>
        public void Dispose()
        {
            // The standard dispose pattern: the shared overload does the release, and the
            // finalizer is then skipped.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <see cref="System.IDisposable"/>
        protected override void Dispose(bool disposing)
        {
            // The class holds nothing of its own to release, so only the base installer's
            // resources are disposed.
            try
            { }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion
    } 
}
