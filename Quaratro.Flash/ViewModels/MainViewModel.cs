using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Threading;
using System.Windows.Input;
using Quaratro.EmrContract;
using Quaratro.EmrContract.Measurements;
using Quaratro.Flash.Devices;
using Quaratro.Flash.Properties;
using Quaratro.Flash.Settings;
using Quaratro.Flash.Views;
using Quaratro.Framework.Core;
using Quaratro.Framework.Logging;
using Quaratro.Flash.Helpers;
using Quaratro.Flash.Wireless;

namespace Quaratro.Flash.ViewModels
{
    /// <summary>
    /// View model for the main window
    /// </summary>
    class MainViewModel : ViewModel<MainViewModel.MainCommandProperties>, IDataErrorInfo
    {
        /// <summary>
        /// Held weakly so the static status setter can reach the live instance without keeping a
        /// discarded view model alive; the setter checks both for null and for a collected target.
        /// </summary>
        private static WeakReference current;
        private static string staticStatusText;
        private readonly SettingsStore settings;
        private string weightString;
        private string weightWarning;
        private bool weightDisabled;
        private string heightString;
        private bool heightDisabled;
        private string firstName;
        private string surname;
        private DateTime? dateOfBirth;
        private string patientId;
        private Gender? gender;
        private int measurementFontSize = 12;

        /// <summary>
        /// Constructor, sets the settings store and a weak pointer to this instance
        /// </summary>
        public MainViewModel()
        {
            settings = SettingsEngine.Settings;
            current = new WeakReference(this);
        }

        /// <summary>
        /// The status text shared with the current main view model
        /// </summary>
        internal static string StaticStatusText
        {
            get { return staticStatusText; }
            set
            {
                // The static field is written first so the text survives even when no view model
                // is alive, and a later instance reads it through StatusText.
                staticStatusText = value;
                if (current != null)
                {
                    var vm = current.Target as MainViewModel;
                    if (vm != null)
                    {
                        // The balloon is shown on every status change, including when the same
                        // text is assigned again.
                        vm.ViewCommands.ShowNotifyIconBubble();
                        vm.OnPropertyChanged("StatusText");
                    }
                }
            }
        }

        /// <summary>
        /// The settings store, see also <see cref="SettingsStore"/>
        /// </summary>
        public SettingsStore Settings
        {
            get { return settings; }
        }

        /// <summary>
        /// The current weight unit, converted for presentation
        /// </summary>
        public string WeightUnit
        {
            get { return settings.UnitWeight.GetSymbol(); }
        }

        /// <summary>
        /// Check and set the textual representation of the weight entered by the user
        /// </summary>
        public string WeightString
        {
            get { return weightString; }
            set
            {
                // Mass.Parse runs before the field is written, so invalid text leaves weightString
                // unchanged and the exception goes back through SetProperty.
                SetProperty(() =>
                {
                    // check value
                    Mass.Parse(value);  // thows an exception when the value is not correct
                    // set value
                    weightString = value;
                    // and clear warning
                    WeightWarning = null;
                }, "WeightString");
            }
        }

        /// <summary>
        /// Set a warning that appears above the weight input box. This may be used to inform to user that
        /// the received value may still arrive for example.
        /// </summary>
        public string WeightWarning
        {
            get { return weightWarning; }
            set
            {
                SetProperty(() =>
                {
                    weightWarning = value;
                }, "WeightWarning");
            }
        }

        /// <summary>
        /// Whether the text box for weight is enabled for editing
        /// </summary>
        public bool WeightDisabled
        {
            get { return weightDisabled; }
            set
            {
                SetProperty(() =>
                {
                    weightDisabled = value;
                }, "WeightDisabled");
            }
        }

        /// <summary>
        /// The current height unit converted for presentation
        /// </summary>
        public string HeightUnit
        {
            get { return settings.UnitHeight.GetSymbol(); }
        }

        /// <summary>
        /// Textual representation of the height entered by the user
        /// </summary>
        public string HeightString
        {
            get { return heightString; }
            set
            {
                SetProperty(() =>
                {
                    // check value
                    Length.Parse(value);  // thows an exception when value is not correct
                    // set value
                    heightString = value;
                }, "HeightString");
            }
        }

        /// <summary>
        /// Whether the text box for height is enabled for editing
        /// </summary>
        public bool HeightDisabled
        {
            get { return heightDisabled; }
            set
            {
                SetProperty(() =>
                {
                    heightDisabled = value;
                }, "HeightDisabled");
            }
        }

        /// <summary>
        /// Does this instance contain any patient data
        /// </summary>
        /// <returns><c>true</c> when any patient data is present.</returns>
        private bool hasPatientData()
        {
            // Unlike AllEntriesAreClear, this ignores the weight and height fields; it only
            // decides whether autosend may go ahead without asking.
            return !string.IsNullOrEmpty(firstName) || !string.IsNullOrEmpty(Surname) || !string.IsNullOrEmpty(PatientId) ||
                   DateOfBirth.HasValue || Gender.HasValue;
        }

        /// <summary>
        /// The first name of the patient, may be empty
        /// </summary>
        public string FirstName
        {
            get { return firstName; }
            set
            {
                SetProperty(() =>
                    {
                        firstName = value;
                    }, "FirstName");
            }
        }

        /// <summary>
        /// The surname of th patient, may be empty
        /// </summary>
        public string Surname
        {
            get { return surname; }
            set
            {
                SetProperty(() =>
                    {
                        surname = value;
                    }, "Surname");
            }
        }

        /// <summary>
        /// The date of birth of the patient, may be empty
        /// </summary>
        public DateTime? DateOfBirth
        {
            get { return dateOfBirth; }
            set
            {
                SetProperty(() =>
                    {
                        dateOfBirth = value;
                    }, "DateOfBirth");
            }
        }

        /// <summary>
        /// The patient id of this patient, may be empty
        /// </summary>
        public string PatientId
        {
            get { return patientId; }
            set
            {
                SetProperty(() =>
                    {
                        patientId = value;
                    }, "PatientId");
            }
        }

        /// <summary>
        /// The gender of the patient, may be empty
        /// </summary>
        public Gender? Gender
        {
            get { return gender; }
            set
            {
                SetProperty(() =>
                {
                    gender = value;
                }
                , "Gender", "IsMale", "IsFemale");
            }
        }

        /// <summary>
        /// Whether this patient is male. Depends on <see cref="Gender"/>
        /// </summary>
        public bool IsMale
        {
            get { return Gender == EmrContract.Measurements.Gender.Male; }
            set
            {
                // Setting false only clears the gender when it is currently Male, so unchecking
                // one button never wipes the value chosen by the other.
                if (value)
                    Gender = EmrContract.Measurements.Gender.Male;
                else if (Gender == EmrContract.Measurements.Gender.Male)    // Didn't found a better way to indicate
                    Gender = null;                                          // we don't know the gender of the patient
            }
        }

        /// <summary>
        /// Whether this patient is female. Depends on <see cref="Gender"/>
        /// </summary>
        public bool IsFemale
        {
            get { return Gender == EmrContract.Measurements.Gender.Female; }
            set
            {
                if (value)
                    Gender = EmrContract.Measurements.Gender.Female;
                else if (Gender == EmrContract.Measurements.Gender.Female)  // Didn't found a better way to indicate
                    Gender = null;                                          // we don't know the gender of the patient
            }
        }

        /// <summary>
        /// Whether the device panel is expanded
        /// </summary>
        public bool DevicesExpanded
        {
            get { return settings.DevicesExpanded; }
            set
            {
                SetProperty(() =>
                {
                    settings.DevicesExpanded = value;
                },
                "DevicesExpanded", "ExpanderHeader", "MinHeight");
                // The minimum height depends on DevicesExpanded (410 expanded, 275 collapsed), so
                // the view is told after the setting changes.
                ViewCommands.NewMinHeight(this);
            }
        }

        /// <summary>
        /// Header for the expander control, contains the most selected measuring devices
        /// </summary>
        public string ExpanderHeader
        {
            get
            {
                // When collapsed, the header shows the chosen devices so they stay visible, for
                // example a scale and stadiometer description filling the two format slots.
                return DevicesExpanded
                        ? Resources.MainViewModel_ExpanderHeader_Devices
                        : string.Format(CultureInfo.InvariantCulture,
                                        Resources.MainViewModel_ExpanderHeader_Devices___0____1_,
                                        SelectedScale >= 0
                                            ? SelectedScaleDevice.Description
                                            : Resources.MainViewModel_ExpanderHeader_No_scale,
                                        SelectedStadiometer >= 0
                                            ? SelectedStadiometerDevice.Description
                                            : Resources.MainViewModel_ExpanderHeader_no_stadiometer);
            }
        }

        /// <summary>
        /// Current status text
        /// </summary>
        public string StatusText { 
            get { return StaticStatusText; }
            set
            {
                SetProperty(() => StaticStatusText = value, "StatusText");
            }
        }

        /// <summary>
        /// The font size for the weight and height text entries
        /// </summary>
        public int MeasurementFontSize
        {
            get { return measurementFontSize; }
            set
            {
                SetProperty(() => measurementFontSize = value, "MeasurementFontSize");
            }
        }

        /// <summary>
        /// The minimum height of the window. Depends on <see cref="DevicesExpanded"/>
        /// </summary>
        public double WindowMinHeight { 
            // 410 when expanded and 275 when collapsed.
            get { return DevicesExpanded ? 410 : 275; } 
        }

        /// <summary>
        /// The last known width, may be used for restoring the main window on next start, see also
        /// <see cref="SettingsStore.WindowWidth"/>
        /// </summary>
        public double WindowWidth {
            get { return settings.WindowWidth; }
            set
            {
                SetProperty(() =>
                {
                    settings.WindowWidth = value;
                }, "WindowWidth");
            }
        }

        /// <summary>
        /// The last known height, see also <see cref="WindowWidth"/>
        /// </summary>
        public double WindowHeight
        {
            get { return settings.WindowHeight; }
            set
            {
                SetProperty(() =>
                {
                    settings.WindowHeight = value;
                }, "WindowHeight");
            }
        }

        /// <summary>
        /// The list of known scales, see also <see cref="SettingsStore.Scales"/>
        /// </summary>
        public IEnumerable<Device> Scales
        {
            get { return settings.Scales; }
        }

        /// <summary>
        /// The list of known stadiometers, see also <see cref="SettingsStore.Stadiometers"/>
        /// </summary>
        public IEnumerable<Device> Stadiometers
        {
            get { return settings.Stadiometers; }
        }

        /// <summary>
        /// An index in the list of <see cref="Scales"/>, or -1 when no scale is selected
        /// </summary>
        public int SelectedScale
        {
            get { return settings.SelectedScale; }
            set
            {
                // Read before SetProperty so the check below sees the error from the earlier
                // selection, not one produced during this assignment.
                var hasError = Errors.ContainsKey("SelectedScale");
                SetProperty(() =>
                {
                    // when no scale is selected and acceptmeasurement returns an error, just ignore it and
                    // assume a selection is made
                    if (value == -1 && hasError)
                        if (!processDevices(SelectedScale, SelectedStadiometer).IsError)
                            return;
                    settings.SelectedScale = value;
                    // Re-validated after storing so both device errors reflect the new pairing;
                    // both properties are raised because one error can affect the other.
                    processDevices(value, SelectedStadiometer);
                }, "SelectedScale", "SelectedStadiometer");
            }
        }

        /// <summary>
        /// An index in the list of <see cref="Stadiometers"/>, or -1 when no stadiometer is selected
        /// </summary>
        public int SelectedStadiometer
        {
            get { return settings.SelectedStadiometer; }
            set
            {
                // Same rule as SelectedScale: the earlier error state is captured before the
                // change is applied.
                var hasError = Errors.ContainsKey("SelectedStadiometer");
                SetProperty(() =>
                {
                    // when no stadiometer is selected and acceptmeasurement returns an error, just ignore it and
                    // assume a selection is made
                    if (value == -1 && hasError)
                        if (!processDevices(SelectedScale, SelectedStadiometer).IsError)
                            return;
                    settings.SelectedStadiometer = value;
                    // Checked against the current scale, since the pair is validated together.
                    processDevices(SelectedScale, value);
                }, "SelectedStadiometer", "SelectedScale");
            }
        }

        /// <summary>
        /// The currently selected scale, or <c>null</c> if no scale is selected
        /// </summary>
        Device SelectedScaleDevice
        {
            get { return getDevice(Scales, SelectedScale); }
        }

        /// <summary>
        /// The currently selected stadiometer, or <c>null</c> if no stadiometer is selected
        /// </summary>
        Device SelectedStadiometerDevice
        {
            get { return getDevice(Stadiometers, SelectedStadiometer); }
        }

        /// <summary>
        /// Returns <c>true</c> when all user entries are empty, including the patient name(s)
        /// </summary>
        private bool AllEntriesAreClear
        {
            get 
            {
                return string.IsNullOrEmpty(FirstName) && string.IsNullOrEmpty(Surname) &&
                       !DateOfBirth.HasValue && string.IsNullOrEmpty(PatientId) && string.IsNullOrEmpty(HeightString) &&
                       !HeightDisabled && string.IsNullOrEmpty(WeightString) && !WeightDisabled && !Gender.HasValue;
            }
        }

        /// <summary>
        /// Given a list of devices and an index, returns a device or <c>null</c> when the device is not selected or the index incorrect
        /// </summary>
        private static Device getDevice(IEnumerable<Device> devices, int index)
        {
            // Covers -1 (no selection) and indexes left stale after the device list shrinks;
            // Count() enumerates the list each call.
            if (index < 0 || index >= devices.Count())
                return null;
            return devices.ElementAt(index);
        }

        /// <summary>
        /// Check whether a certain scale and stadiometer can be used together
        /// </summary>
        /// <param name="scaleIndex">An index in the list of <see cref="Scales"/></param>
        /// <param name="stadiometerIndex">An index in the list of <see cref="Stadiometers"/></param>
        private DeviceErrorStatus processDevices(int scaleIndex, int stadiometerIndex)
        {
            // check for selected items
            var scale = getDevice(Scales, scaleIndex);
            var stadiometer = getDevice(Stadiometers, stadiometerIndex);
            // sanity check
            DeviceErrorStatus result;
            // Two wireless devices must share a network id; the check is skipped when either one
            // is a COM device or missing.
            if (scale != null && stadiometer != null && !scale.IsComDevice && !stadiometer.IsComDevice && scale.NetworkId != stadiometer.NetworkId)
                result = new DeviceErrorStatus { ScaleError = Resources.MainViewModel_processDevices_Scale_and_stadiometer_must_belong_to_the_same_wireless_cell_, StadiometerError = Resources.MainViewModel_processDevices_Scale_and_stadiometer_must_belong_to_the_same_wireless_cell_ };
            else
            {    // device's logic
                result = DeviceEnvironment.AcceptMeasurement(scale, stadiometer);
            }
            // done, notify property listeners about changes and set errors if any
            SetError("SelectedScale", result.ScaleError);
            SetError("SelectedStadiometer", result.StadiometerError);
            // DevicesExpanded is raised because its IDataErrorInfo entry merges the two device
            // errors for the collapsed header.
            OnPropertyChanged("DevicesExpanded", "SelectedScale", "SelectedStadiometer");
            // return result
            return result;
        }

        /// <summary>
        /// Specify captions dependent on the current locale
        /// </summary>
        /// <param name="propertyName">For which property to return the caption</param>
        /// <returns>The captions or a default value otherwise</returns>
        public override string GetCaption(string propertyName)
        {
            return Properties.Resources.ResourceManager.GetString("MainViewModel_Caption_" + propertyName) ?? base.GetCaption(propertyName);
        }

        /// <summary>
        /// Start listening to incoming value from the scale and stadiometer, and for patient values of the emr module
        /// </summary>
        public void StartListening()
        {
            // Subscribed before the module is set up, so device readings still arrive if module
            // construction fails.
            DeviceEnvironment.QuantityReceived += deviceEnvironment_QuantityReceived;

            try
            {
                // start accepting data from EMR
                Main.ModuleEngine.EnsureModuleConstructed();

                // the module might be null when the plugin dlls have not been installed
                if (Main.ModuleEngine.Module != null)
                {
                    Main.ModuleEngine.Module.PatientFromEmr += module_PatientReceived;
                }
            }
            catch (Exception ex)
            {
                // show any errors to the user
                ViewCommands.ShowMessageBox(ex);
                // and try again next run
                Main.ModuleEngine.SuspendModule();
            }

            Commands.SendToEmr.OnCanExecuteChanged();

            // Unlike the property setters, an invalid device pairing at startup is thrown to the
            // caller.
            processDevices(SelectedScale, SelectedStadiometer).ThrowOnError();
        }

        /// <summary>
        /// Stop listening
        /// </summary>
        public void StopListening()
        {
            DeviceEnvironment.QuantityReceived -= deviceEnvironment_QuantityReceived;

            if (Main.ModuleEngine.Module != null)
                Main.ModuleEngine.Module.PatientFromEmr -= module_PatientReceived;
        }

        /// <summary>
        /// Data may be received from either a COM device, of from the DLL that communicates with the WL module
        /// </summary>
        private void deviceEnvironment_QuantityReceived(object sender, QuantityReceivedEventArgs e)
        {
            // weird logic, but null means not found or error
            if (e.Quantity == null)
            {
                // A null quantity means the wireless module was not found; only selected non-COM
                // devices get this error, since COM devices do not use it.
                string notFoundMessage = Resources.Wireless_WL_module_not_found + "\n" + Resources.Wireless_Click_here_for_retry;
                var device = SelectedScaleDevice;
                if (device != null && !device.IsComDevice)
                {
                    SetError("SelectedScale", notFoundMessage);
                    OnPropertyChanged("SelectedScale");
                }                
                device = SelectedStadiometerDevice;
                if (device != null && !device.IsComDevice)
                {
                    SetError("SelectedStadiometer", notFoundMessage);
                    OnPropertyChanged("SelectedStadiometer");
                }
                OnPropertyChanged("DevicesExpanded");
            }
            else
            {
                // first set patient id
                var module = Main.ModuleEngine.Module;
                // Only asked for while the form is empty, so the EMR never overwrites patient data
                // already typed or a reading already held.
                if (AllEntriesAreClear && module != null && module.SupportsRequestCurrentPatient)
                    module.RequestCurrentPatient();
                // then set quantity
                if (e.Quantity is Mass)
                {
                    // Formatted with the current culture's decimal separator so the WeightString
                    // setter can parse it back.
                    WeightString = e.Quantity.ToString<MassUnit>(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, SettingsEngine.Settings.UnitWeight);
                    WeightWarning = Resources.MainViewModel_deviceEnvironment_QuantityReceived_Hold_function_of_scale_active;
                    // Locking the box marks the value as coming from the scale; the send log reads
                    // this flag to tell received from manual entries.
                    WeightDisabled = true;
                    Log.Info("Weight received: {0}", weightString);
                }
                else
                {
                    HeightString = e.Quantity.ToString<LengthUnit>(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, SettingsEngine.Settings.UnitHeight);
                    HeightDisabled = true;
                    Log.Info("Height received: {0}", heightString);
                }
            }
            // remark: changing the text box values does not call OnCanExecuteChanged, so the ICommand doesn't know the user entered new values,
            // leading to some overhead.
            if (SettingsEngine.Settings.IsAutosend && !hasPatientData())
            {
                // Passed through the dispatcher with one null argument, so the send runs on the UI
                // thread after the bound fields are updated.
                Main.MainFrame.Dispatcher.Invoke((Action<object>)Commands.SendToEmr.Execute, new object[1]);   // invoke so it gets executed after update
                ViewCommands.BlinkNotifyIcon();    // let the user know a measurement is sent
            }
            else
                ViewCommands.Display();         // otherwise just display the dialog
        }

        /// <summary>
        /// Sets the new patient data
        /// </summary>
        private void module_PatientReceived(object sender, PatientEventArgs e)
        {
            // These assignments replace any patient data already in the form; a null field in the
            // incoming patient clears the entry.
            FirstName = e.Patient.FirstName;
            Surname = e.Patient.Surname;
            PatientId = e.Patient.Id;
            DateOfBirth = e.Patient.DateOfBirth;
            Gender = e.Patient.Gender;
            Log.Info("Patient data received: {0}", e.Patient);
            ViewCommands.Display();
        }

        private void clearEntries()
        {
            // Empty strings rather than null; both count as clear for AllEntriesAreClear and
            // hasPatientData.
            FirstName = string.Empty;
            Surname = string.Empty;
            DateOfBirth = null;
            PatientId = string.Empty;
            HeightString = string.Empty;
            HeightDisabled = false;
            WeightString = string.Empty;
            WeightDisabled = false;
            Gender = null;
        }

        /// <summary>
        /// The <c ref="MainCommandProperties"/> holds all commands executable in the WPF window. Using commands
        /// in the WPF model will force the (implicit) databinding between user entered data to be updated, this
        /// wasn't the case when an ordinary button <c>Click</c> event is handled
        /// </summary>
        protected override MainCommandProperties NewCommandProperties
        {
            get { return new MainCommandProperties(this); }
        }

        public class MainCommandProperties : CommandProperties<MainViewModel>
        {
            public MainCommandProperties(MainViewModel vm)
                : base(vm)
            { }

            private Command sendToEmr;
            public Command SendToEmr { get { return sendToEmr ?? (sendToEmr = new Command(sendToEmrExecute, canSendToEmrExecute)); } }

            private static bool canSendToEmrExecute()
            {
                // Also checked when the command is invoked from autosend, so a missing module
                // stops the send before it starts.
                return Main.ModuleEngine != null && Main.ModuleEngine.Module != null;
            }

            private void sendToEmrExecute()
            {
                // Runs before parsing, so device or field errors stop the send first.
                ViewModel.CheckErrors();
                // specify measurements
                var weight = Mass.Parse(ViewModel.WeightString);
                var height = Length.Parse(ViewModel.HeightString);
                var measurement = new EmrContract.Measurements.Measurement(weight, height, new Patient
                    {
                        FirstName = ViewModel.FirstName, Surname = ViewModel.Surname, Id = ViewModel.PatientId, DateOfBirth = ViewModel.DateOfBirth, Gender = ViewModel.Gender
                    });
                // if both are empty, the result will be  empty too, don't allow that
                if (measurement.WeightMeasurement == null && measurement.HeightMeasurement == null)
                    throw new QuaratroException(Resources.MainCommandProperties_sendToEmrExecute_Neither_a_weight_nor_a_height_has_been_entered_);
                // send
                while (true)   // loop may be repeated when an exception occurs and user specifies retry
                    try
                    {
                        // log the current situation. We log before ut gets sent, just if an exception occurs
                        var result = "";
                        if (measurement.WeightMeasurement != null)
                            result = "Weight " + (ViewModel.WeightDisabled ? "received from scale" : "entered manually");
                        if (measurement.HeightMeasurement != null)
                            Utilities.AddDelimitedTo("Height " + (ViewModel.HeightDisabled ? "received from stadiometer" : "entered manually"), ref result, ", ");
                        // Logged before each attempt, so a failed send still leaves a record of
                        // what was tried.
                        Log.Info("Sending measurement: {0}\n{1}", measurement, result);
                        Main.ModuleEngine.Module.SendMeasurement(measurement);
                        break;
                    }
                    catch (Exception ex)
                    {
                        if (ViewModel.ViewCommands.ShowMessageBox(ex, MessageBoxKind.Retry) != true)
                            return;
                    }
                // everything fine, clear all entries and minimize the window
                ViewModel.clearEntries();
                ViewModel.ViewCommands.Minimize();
            }

            private ICommand gotoSettings;
            public ICommand GotoSettings { get { return gotoSettings ?? (gotoSettings = new Command(gotoSettingsExecute)); } }

            private void gotoSettingsExecute()
            {
                // An empty password opens settings directly; otherwise the password prompt comes
                // first.
                if (string.IsNullOrEmpty(ViewModel.Settings.Password))
                    ViewModel.ViewCommands.GotoSettings();
                else
                    ViewModel.ViewCommands.GotoSettingsPassword();
            }

            private ICommand help;
            public ICommand Help { get { return help ?? (help = new Command(helpExecute)); } }

            private static void helpExecute()
            {
                Utilities.ShowHelp(Main.MainFolder, "User");
            }

            protected override void GoHomeExecute()
            {
                ViewModel.clearEntries();
                ViewModel.ViewCommands.Minimize();
            }
        }

        string IDataErrorInfo.Error
        {
            get { return string.Empty; }
        }

        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                string result;
                // The header gets the combined device errors only while collapsed; when expanded,
                // each dropdown shows its own error.
                if (columnName == "DevicesExpanded")    // master error report the combination of scale / stadiometer
                {
                    if (DevicesExpanded)
                        result = null;
                    else
                    {
                        Errors.TryGetValue("SelectedScale", out result);
                        string error;
                        Errors.TryGetValue("SelectedStadiometer", out error);
                        // A shared error, such as the wireless-cell mismatch set on both devices,
                        // is shown once instead of twice.
                        if (error != result)
                            Utilities.AddDelimitedTo(error, ref result, "\n");
                    }
                }
                else
                    Errors.TryGetValue(columnName, out result);
                return result;
            }
        }
    }
}
