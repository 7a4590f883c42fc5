/*
 * Presents and edits the general settings: the password, the autostart, taskbar and autosend
 * options, and the list of EMR integration modules together with the selected one. The constructor
 * copies the stored settings and the module engine's descriptor list into properties, so edits
 * stay local until the Apply command writes them back to SettingsEngine and Main.ModuleEngine and
 * then saves. IsDirty compares those properties with the stored values and the engine's active
 * module. The nested command class adds modules through a file dialog, removes the selected one
 * and opens a module's configuration page; dropping a file on the view reaches the same
 * AddAssembly path as the file dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Win32;
using Quaratro.EmrContract;
using Quaratro.Flash.EmrInterface;
using Quaratro.Flash.Properties;
using Quaratro.Flash.Settings;
using Quaratro.Flash.Views;
using Quaratro.Flash.Views.Settings.General;
using Quaratro.Framework.Core;
using Quaratro.Framework.Logging;

namespace Quaratro.Flash.ViewModels.Settings
{
    internal class GeneralViewModel : ViewModel<GeneralViewModel.GeneralCommandProperties>
    {
        #region ctor

        public GeneralViewModel()
        {
            // In the designer the engine and settings are not read, so all properties keep their
            // defaults.
            if (IsInDesignMode)
            {
                return;
            }

            // retrieve and save everything from the flash engine...
            try
            {
                // The descriptors are copied into a new collection, so adding or removing entries
                // here leaves the engine's own list untouched until Apply passes this collection
                // to SetDescriptorList.
                DescriptionItems = new ObservableCollection<ModuleDescriptor>(Main.ModuleEngine.DescriptorList);
                DescriptionIndex = Main.ModuleEngine.ActiveDescriptorIndex;

                Password = SettingsEngine.Settings.Password;
                IsStartAutomatically = SettingsEngine.Settings.IsStartAutomatically;
                IsShowInTaskbar = SettingsEngine.Settings.IsShowInTaskbarWhenMinimized;
                IsAutosend = SettingsEngine.Settings.IsAutosend;
            }
            catch (Exception ex)
            {
                // A failure is only logged; any property not yet assigned keeps its default value
                // and the view still opens.
                Log.Error(ex.Message);
            }
        }

        #endregion
        #region Properties

        #region DescriptionItems Property

        private ObservableCollection<ModuleDescriptor> descriptionItems;

        public ObservableCollection<ModuleDescriptor> DescriptionItems
        {
            get { return descriptionItems; }
            set { SetProperty( () => descriptionItems = value, "DescriptionItems" ); }
        }
        #endregion
        #region DescriptionIndex Property
        private int descriptionIndex;
        public int DescriptionIndex
        {
            get { return descriptionIndex; }
            set
            {
                // Every computed property that reads the index is named here, so the view
                // refreshes the suspended flag, the description text and the selection state with
                // each change of selection.
                SetProperty(() => descriptionIndex = value,
                    "DescriptionIndex", "IsModuleSuspended", "EmrModuleDescription", "IsModuleSelected");
            }
        }
        #endregion

        #region EmrModuleDescription Property
        public string EmrModuleDescription
        {
            get
            {
                // An index of -1 means nothing is selected; the dash shown then keeps the
                // description field from indexing the list.
                if (DescriptionIndex < 0)
                {
                    return "-";
                }

                // The English labels in the module's description are swapped for localized ones,
                // e.g. "Protocol: X | Version 2 | Vendor: Y" becomes the same text with
                // Resources.Protocol, Resources.Version and Resources.Vendor in place of the three
                // labels.
                return descriptionItems[DescriptionIndex].Description
                    .Replace( "Protocol: ", Resources.Protocol + ": ")
                    .Replace( "| Version ", "| " + Resources.Version + " ")
                    .Replace( "| Vendor: ", "| " + Resources.Vendor + ": " );
            }
        }
        #endregion

        #region IsModuleSuspended Property
        public bool IsModuleSuspended
        {
            get
            {
                // A suspended engine marks every entry as suspended; otherwise only the entry that
                // is both selected and the engine's active module counts, and only while the
                // engine reports that module as suspended.
                if (Main.ModuleEngine.IsEngineSuspended)
                {
                    return true;
                }

                if (Main.ModuleEngine.IsModuleSuspended &&
                    Main.ModuleEngine.ActiveDescriptorIndex == DescriptionIndex)
                {
                    return true;
                }

                return false;
            }
        }
        #endregion

        #region IsModuleSelected Property
        public bool IsModuleSelected
        {
            get { return this.DescriptionIndex >= 0; }
        }
        #endregion

        #region IsStartAutomatically Property
        private bool isStartAutomatically;

        public bool IsStartAutomatically
        {
            get { return isStartAutomatically; }
            set { SetProperty( () => isStartAutomatically = value, "IsStartAutomatically" ); }
        }
        #endregion
        #region Password Property
        private string password;

        public string Password
        {
            get { return password; }
            // PasswordRepeat is notified too, so a view checking both fields re-evaluates the
            // repeat when the first one changes.
            set { SetProperty( () => password = value, "Password", "PasswordRepeat" ); }
        }
        #endregion
        #region PasswordRepeat Property
        private string passwordRepeat;

        public string PasswordRepeat
        {
            get { return passwordRepeat; }
            set
            {
                SetProperty( () =>
                             {
                                 passwordRepeat = value;
                                 // The check runs inside the setter, so a missing or mismatching
                                 // password raises a QuaratroException as soon as the repeat is
                                 // entered.
                                 checkPasswords();
                             }, "PasswordRepeat", "Password" );
            }
        }
        #endregion
        #region IsShowInTaskbar Property
        private bool isShowInTaskbar;

        public bool IsShowInTaskbar
        {
            get { return isShowInTaskbar; }
            set { SetProperty( () => isShowInTaskbar = value, "IsShowInTaskbar" ); }
        }
        #endregion

        #region IsAutosend Property

        bool isAutosend;

        public bool IsAutosend
        {
            get { return isAutosend; }
            set { SetProperty(() => isAutosend = value, "IsAutosend"); }
        }
        #endregion
        #endregion

        #region Commands

        private Boolean getIsModuleChanged()
        {
            // at least one of them MINUS ONE?
            if (descriptionIndex < 0 || Main.ModuleEngine.ActiveDescriptorIndex < 0)
            {
                // When either index is -1 the selection differs only if the two values differ,
                // e.g. both -1 means unchanged, while -1 against 0 means changed.
                return (descriptionIndex != Main.ModuleEngine.ActiveDescriptorIndex);
            }

            // they are NOT equal DescriptionItems(selected version) vs. EngineModuleList(actual version) 
            return (!Equals(descriptionItems[descriptionIndex],
                            Main.ModuleEngine.DescriptorList[Main.ModuleEngine.ActiveDescriptorIndex]));
        }

        #region IsDirty

        protected override Boolean IsDirty
        {
            get
            {
                // The base flag covers changes that have no stored counterpart, such as entries
                // added or removed in the module list, which set IsDirty directly.
                return base.IsDirty ||
                       Password != SettingsEngine.Settings.Password ||
                       isStartAutomatically != SettingsEngine.Settings.IsStartAutomatically ||
                       IsShowInTaskbar != SettingsEngine.Settings.IsShowInTaskbarWhenMinimized ||
                       isAutosend != SettingsEngine.Settings.IsAutosend ||
                       getIsModuleChanged();
            }
        }
        #endregion
        #region CaptionProperties
        public override string GetCaption(string propertyName)
        {
            // Captions are looked up under "GeneralViewModel_Caption_" plus the property name;
            // when the resources hold no such key, the base caption is used.
            return Resources.ResourceManager.GetString( "GeneralViewModel_Caption_" + propertyName ) ?? base.GetCaption( propertyName );
        }
        #endregion

        #region GeneralModuleSettingsCommandProperties
        public class GeneralCommandProperties : SettingsBaseCommandProperties<GeneralViewModel>
        {
            #region ctor from project settings

            public GeneralCommandProperties(GeneralViewModel vm)
                : base(vm)
            {
            }
            #endregion
            #region Properties

            #region Configure Property

            private ICommand configure;
            public ICommand Configure
            {
                get { return configure ?? ( configure = new Command<NavigationService>( configureExecute ) ); }
            }

            private void configureExecute(NavigationService navi)
            {
                // CanLeave decides first whether the page may be left for the configuration page;
                // when it returns false nothing is unloaded or opened.
                if ( ViewModel.CanLeave() )
                {
                    try
                    {
                        // The running module is torn down before its assembly is loaded again for
                        // configuration; any failure from here on is shown in a message box
                        // instead of propagating.
                        Main.ModuleEngine.DestructModule();
                        ModuleDescriptor descriptor = ViewModel.DescriptionItems[ViewModel.DescriptionIndex];
                        Type type = Assembly.LoadFile( descriptor.FilePath ).GetType( descriptor.ClassName );
                        object[] attrs = type.GetCustomAttributes( typeof( EmrModuleAttribute ), false );
                        // The class must carry exactly one EmrModuleAttribute, since its
                        // ConfigurationLinkType names the configuration type; none or several
                        // abort with a message.
                        if ( attrs.Length != 1 )
                        {
                            throw new QuaratroException( Resources.GeneralCommandProperties_configureExecute_There_is_no_configuration_defined_for_this_module_ );
                        }
                        var attr = (EmrModuleAttribute)attrs[0];
                        // The configuration type is built through its parameterless constructor.
                        var conf = attr.ConfigurationLinkType.GetConstructor( Type.EmptyTypes ).Invoke( null );
                        // A configuration that is itself a WPF Page is navigated to directly;
                        // anything else is treated as an IPersistor and shown in the generic
                        // configuration page with the module's name and descriptor.
                        var page = conf as Page ?? new PageGenericConfiguration( (IPersistor)conf, attr.Name, descriptor );
                        navi.Navigate( page );
                    }
                    catch ( Exception ex )
                    {
                        ViewModel.ViewCommands.ShowMessageBox( ex );
                    }
                }
            }
            #endregion
            #endregion

            #region Methods

            protected override void ApplyExecute()
            {
                // checkPasswords can throw exceptions... so we MUST do it at the beginning...
                ViewModel.checkPasswords();
                // only set the password if we really changed it...
                if ( SettingsEngine.Settings.Password != ViewModel.Password )
                {
                    // The stored password is replaced only when it differs, so an unchanged
                    // password is not written again.
                    SettingsEngine.Settings.Password = ViewModel.Password;
                }


                if ( SettingsEngine.Settings.IsStartAutomatically != ViewModel.IsStartAutomatically )
                {
                    SettingsEngine.Settings.IsStartAutomatically = ViewModel.IsStartAutomatically;
                    // The per-user Run key launches the listed command at logon; the entry starts
                    // this executable with the "minimized" argument, and the registry is touched
                    // only when the option changed.
                    using ( RegistryKey key = Registry.CurrentUser.OpenSubKey( "Software\\Microsoft\\Windows\\CurrentVersion\\Run", true ) )
                    {
                        if ( SettingsEngine.Settings.IsStartAutomatically )
                        {
                            if ( key != null ) key.SetValue( "quaratro flash", Assembly.GetExecutingAssembly().Location + " minimized" );
                        }
                        else
                        {
                            // Passing false means a missing value is not an error, so turning
                            // autostart off when no entry exists simply does nothing.
                            if ( key != null ) key.DeleteValue( "quaratro flash", false );
                        }
                    }
                }

                SettingsEngine.Settings.IsShowInTaskbarWhenMinimized = ViewModel.IsShowInTaskbar;
                SettingsEngine.Settings.IsAutosend = ViewModel.isAutosend;

                // Only a module that changed is destructed; the list and selection are handed to
                // the engine either way, and SettingsEngine.Write saves the settings last, after
                // every value above is set.
                if ( ViewModel.getIsModuleChanged() )
                {
                    Main.ModuleEngine.DestructModule();
                }

                Main.ModuleEngine.SetDescriptorList( ViewModel.DescriptionItems );
                Main.ModuleEngine.SelectModule( ViewModel.DescriptionIndex );

                SettingsEngine.Write();
            }
            
            #endregion

            #region AddModule commands
            private ICommand add;
            public ICommand Add
            {
                get { return add ?? ( add = new Command( addExecute ) ); }
            }

            private void addExecute()
            {
                var dlg = new OpenFileDialog()
                              {
                                  InitialDirectory = Main.ModuleEngine.ModulesFolder,
                                  Filter =
                                      "quaratro EMR integration module package (*.sem.zip)|*.sem.zip|quaratro EMR integration module (*.sem.dll)|*.sem.dll",
                                  RestoreDirectory = true
                              };
                // ShowDialog returns a nullable bool, so only an explicit OK adds the file; cancel
                // or close leaves the list as it is.
                if ( dlg.ShowDialog() == true )
                {
                    ViewModel.AddAssembly( dlg.FileName );
                }
            }
            #endregion

            #region RemoveModule commands
            private ICommand remove;
            public ICommand Remove
            {
                get { return remove ?? ( remove = new Command( removeExecute ) ); }
            }

            private void removeExecute()
            {
                // The entry at the selected index is removed; a collection change does not pass
                // through SetProperty, so the dirty flag is set by hand to enable Apply.
                ViewModel.DescriptionItems.Remove( ViewModel.DescriptionItems[ViewModel.DescriptionIndex] );
                ViewModel.IsDirty = true;
            }

            #endregion
        }
        #endregion
        #endregion

        #region Methods

        private void checkPasswords()
        {
            if ( String.IsNullOrEmpty( password ) )
            {
                throw new QuaratroException( Resources.GeneralViewModel_checkPasswords_Please_provide_a_password_ );
            }
            if ( password != SettingsEngine.Settings.Password || passwordRepeat != null )
            {
                if ( password != passwordRepeat )
                {
                    throw new QuaratroException( Resources.GeneralViewModel_checkPasswords_The_password_and_the_repeated_password_don_t_match_ );
                }
            }
        }

        #endregion

        #region Methods to support drag and drop of assemblies

        internal void DragDrop(DragEventArgs e)
        {
            // Only a single dropped file ending in .sem.zip or .sem.dll, in any letter case, is
            // accepted; everything else falls through to the None effect at the end.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var droppedFiles = e.Data.GetData(DataFormats.FileDrop) as string[];
                if (droppedFiles != null && droppedFiles.Length == 1)
                {
                    string fileName = droppedFiles[0];
                    if (fileName.ToLower().EndsWith(".sem.zip") || fileName.ToLower().EndsWith(".sem.dll"))
                    {
                        // During drag-over the Copy effect is only signalled; on the actual Drop
                        // the add is queued on the main frame's dispatcher, so it runs after the
                        // drop event handler has returned.
                        if (e.RoutedEvent.Name == "Drop")
                        {
                            Main.MainFrame.Dispatcher.BeginInvoke(
                                    new Action(delegate
                                    {
                                        AddAssembly(fileName);
                                    }
                                    )
                                );
                        }
                        else
                        {
                            e.Effects = DragDropEffects.Copy;
                            e.Handled = true;
                        }
                        return;
                    }
                }
            }
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        internal void AddAssembly(string fileName)
        {
            IEnumerable<ModuleDescriptor> modules;
            try
            {
                // The engine reads the file and returns its descriptors; IsDirty is set right
                // after the call returns, even when it yields no descriptors.
                modules = Main.ModuleEngine.AddAssembly(fileName);
                IsDirty = true;                
            }
            catch (FileLoadException)
            {
                // A FileLoadException is passed on to the caller, while any other failure is shown
                // to the user and ends the add.
                throw;
            }
            catch (Exception ex)
            {
                ViewCommands.ShowMessageBox(ex);
                return;
            }

            if (modules == null)
            {
                return;     //no valid descriptors available
            }

            bool replaceAll = false;
            string fileOfAlreadyLoadedModule = null;
            foreach (var descriptor in modules)
            {
                // A missing match is recognised by a null Name on the value FirstOrDefault
                // returns.
                ModuleDescriptor sameClass = DescriptionItems.FirstOrDefault( item => item.ClassName == descriptor.ClassName );
                if ( sameClass.Name != null ) // ClassName of new item is already known...
                {
                    // The confirmation is asked for each known class name; once one is confirmed,
                    // a later refusal no longer ends the loop, because the flag is only ever OR-ed
                    // to true.
                    replaceAll |= ViewCommands.ShowMessageBox
                        ( new Exception( String.Format( Resources.GeneralCommandProperties_addExecute_There_is_already_an_entry_for___0___in_the_list, descriptor.Name ) ),
                          MessageBoxKind.Confirmation ) == true;
                    if ( !replaceAll )
                    {
                        // Refusing returns at once, so descriptors already added in this loop stay
                        // in the list and the selection is not moved.
                        return;
                    }
                    DescriptionItems.Remove( sameClass );
                    // check whether the module is still loaded...
                    string repeatedClassName = descriptor.ClassName;
                    // The class may already be loaded into the app domain from an earlier file; if
                    // it came from another location than the new file, that location is remembered
                    // for the warning below.
                    Assembly loadedAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault( assembly => assembly.GetType( repeatedClassName ) != null );
                    Type type = loadedAssembly == null ? null : loadedAssembly.GetType( repeatedClassName );
                    if ( type != null && String.Compare( type.Assembly.Location, descriptor.FilePath, StringComparison.OrdinalIgnoreCase ) != 0 ) // file locations are not equal....
                    {
                        fileOfAlreadyLoadedModule = type.Assembly.Location;
                    }
                }
                DescriptionItems.Add( descriptor );
            }

            // The first returned module becomes the selected entry, which also refreshes the
            // description and suspended state through the DescriptionIndex setter.
            this.DescriptionIndex = DescriptionItems.ToList().FindIndex( item => Equals( item, modules.First() ) );

            if ( fileOfAlreadyLoadedModule != null )
            {
                // maybe we do not need to inform about the problem here, because there will be the thread exception handler that does the job as a fallback....
                // but nevertheless it is helpful to have the information in the UI ....
                ViewCommands.ShowMessageBox
                    ( new QuaratroException(
                          String.Format(
                              Resources.GeneralCommandProperties_addExecute_This_module_has_already_been_loaded,
                              fileOfAlreadyLoadedModule ) ) );
                // After the user is told which file already holds the module, the whole engine is
                // suspended and the view is told to refresh the suspended indicator.
                Main.ModuleEngine.SuspendEngine();
                OnPropertyChanged( "IsModuleSuspended" );
            }
        }

        #endregion

        protected override GeneralCommandProperties NewCommandProperties
        {
            // Every read yields a new command set bound to this view model.
            get { return new GeneralCommandProperties( this ); }
        }
    }
}
