/*
 * View model for a settings page that lists wireless channels and devices for three networks and
 * lets the user register new devices. Start subscribes to WirelessDataReceived, which fills
 * Channels and Devices per network, and runs Refresh; Stop removes that handler. The nested
 * command class drives WirelessEnvironment: Refresh polls every network in turn, SetCell switches
 * the active network, StartRegistration toggles learn mode, and Close saves the devices to
 * settings and navigates back. refreshUi is the shared wait loop that pumps the page's dispatcher
 * until no request is pending.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Navigation;
using Quaratro.Flash.Devices;
using Quaratro.Flash.Wireless;
using Quaratro.Wireless.PcDevice;
using System.Windows.Input;
using Quaratro.Framework.Core;
using Quaratro.Framework.Logging;
using Quaratro.Flash.Helpers;
using System.Windows.Threading;
using Quaratro.Flash.Settings;
using Strings = Quaratro.Flash.Properties.Resources;

namespace Quaratro.Flash.ViewModels.Settings.Devices
{
    internal class WirelessConfigureViewModel : ViewModel<WirelessConfigureViewModel.WirelessConfigureCommandProperties>
    {
        private Dispatcher dispatcher;
        private Page page;
        public WirelessConfigureViewModel()
        {
            // Every per-network array has CNT_NETWORKS entries indexed by network number, and each
            // channel list starts as CNT_CHANNELS zero bytes. The start text is already set here
            // because field initializers run before the constructor body.
            IsActive = new bool[CNT_NETWORKS];
            IsLearning = new bool[CNT_NETWORKS];
            channels = new byte[CNT_NETWORKS][];
            devices = new IEnumerable<Device>[CNT_NETWORKS];
            RegistrationButtonText = new string[CNT_NETWORKS];
            for (int i = 0; i < CNT_NETWORKS; i++)
            {
                channels[i] = new byte[CNT_CHANNELS];
                RegistrationButtonText[i] = textRegistrationStart;
            }
        }

        private readonly string textRegistrationStart = Strings.WirelessConfigureViewModel_TEXT_REGISTRATION_START;

        private readonly string textRegistrationFinish = Strings.WirelessConfigureViewModel_TEXT_REGISTRATION_FINISH;

        private const int CNT_CHANNELS = 3; 

        private const int CNT_NETWORKS = 3; 

        private byte[][] channels;

        public byte[][] Channels
        {
            get { return channels; }
            set { SetProperty(() => { channels = value; }, "Channels"); }
        }
        
        private IEnumerable<Device>[] devices;

        public IEnumerable<Device>[] Devices
        {
            get { return devices; }
            set { SetProperty(() => { devices = value; }, "Devices"); }
        }

        public bool[] IsLearning { get; private set; }

        private bool isLearnMode;

        public bool IsLearnMode
        {
            get { return isLearnMode; }
            set
            {
                // The learn state is mirrored only into the entries for the current activeNetwork;
                // switching network afterwards leaves those entries as they were.
                SetProperty(() => 
                    { 
                        isLearnMode = value;
                        IsLearning[activeNetwork] = value;
                        RegistrationButtonText[activeNetwork] = value ? textRegistrationFinish : textRegistrationStart;
                    },
                    "IsLearnMode", "IsLearning", "RegistrationButtonText");
            }
        }

        private byte activeNetwork;

        public bool[] IsActive { get; private set; }

        public string[] RegistrationButtonText { get; private set; }

        public byte ActiveNetwork
        {
            get {return activeNetwork;}
            set 
            {
                // A new array is made each time, so exactly one network is marked active; a value
                // of CNT_NETWORKS or more throws IndexOutOfRangeException.
                SetProperty(() =>
                    {
                        activeNetwork = value;
                        IsActive = new bool[CNT_NETWORKS];
                        IsActive[value] = true;
                    }, 
                    "ActiveNetwork", "IsActive", "IsLearning");
            }
        }

        public override string GetCaption(string propertyName)
        {
            // Looks up a resource such as WirelessConfigureViewModel_Caption_Channels and falls
            // back to the base caption when the key is missing.
            return Strings.ResourceManager.GetString("WirelessConfigureViewModel_Caption_" + propertyName) ?? base.GetCaption(propertyName);
        }

        public void Start(Page wirelessConfigurePage)
        {
            // The dispatcher and page are kept for later column-width recalculations; they must be
            // set before the first refresh runs, because refreshUi pumps this dispatcher.
            dispatcher = wirelessConfigurePage.Dispatcher;
            page = wirelessConfigurePage;
            
            WirelessEnvironment.WirelessDataReceived += wirelessEnvironment_WirelessDataReceived;
            Commands.RefreshExecute();
        }

        private void wirelessEnvironment_WirelessDataReceived(object sender, WirelessDataReceivedEventArgs e)
        {
            switch (e.DataType)
            {
                case WirelessDataType.Channel:
                    // Channel data arrives as a List<byte> and device data as an
                    // IEnumerable<Device>. e.ActiveNetwork picks the slot, and the array is
                    // changed in place, so only a change for the whole array property is raised.
                    Channels[e.ActiveNetwork] = ((List<byte>)e.Data).ToArray();
                    OnPropertyChanged("Channels");
                    break;
                case WirelessDataType.Device:
                    Devices[e.ActiveNetwork] = (IEnumerable<Device>)e.Data;
                    OnPropertyChanged("Devices");
                    dispatcher.Invoke(() => ViewCommands.RecalculateColumnWidths(page, e.ActiveNetwork));
                    break;
            }
        }

        public void Stop()
        {
            WirelessEnvironment.WirelessDataReceived -= wirelessEnvironment_WirelessDataReceived;
        }

        protected override WirelessConfigureCommandProperties NewCommandProperties
        {
            get { return new WirelessConfigureCommandProperties(this); }
        }

        public class WirelessConfigureCommandProperties : CommandProperties<WirelessConfigureViewModel>
        {
            public WirelessConfigureCommandProperties(WirelessConfigureViewModel vm)
                : base(vm)
            {
            }

            private ICommand refresh;

            public ICommand Refresh
            {
                get
                {
                    if (refresh == null)
                    {
                        refresh = new Command(RefreshExecute);
                    }
                    return refresh;
                }
            }

            internal void RefreshExecute()
            {
                // The environment is initialized on the first refresh; a missing module reaches
                // the caller before the wait cursor is set.
                if (!WirelessEnvironment.IsInitialized)
                {
                    try
                    {
                        WirelessEnvironment.Init();
                    }
                    catch (WirelessModulNotFoundException)
                    {
                        // Turns the missing-module case into a QuaratroException carrying a
                        // localized message for the user.
                        throw new QuaratroException(Properties.Resources.Wireless_WL_module_not_found);
                    }
                }
                
                ViewModel.ViewCommands.CursorWait();

                // Each network is made active in turn so the requests go to it. The caller's
                // network is restored in finally, and any error during the loop is shown in a
                // message box instead of being thrown.
                byte savedActiveNetwork = WirelessEnvironment.ActiveNetwork;

                try
                {
                    for (byte networkIndex = 0; networkIndex < CNT_NETWORKS; networkIndex++)
                    {
                        WirelessEnvironment.ActiveNetwork = networkIndex;
                        
                        //requests
                        Log.Debug("Requesting channel for network {0}", networkIndex);
                        WirelessEnvironment.RequestChannels();
                        refreshUi(0);

                        Log.Debug("Requesting devices for network {0}", networkIndex);
                        WirelessEnvironment.RequestDevices();
                        refreshUi(0);

                        // Serial numbers are requested up to three times: refreshUi(2) and
                        // refreshUi(1) return true after a timeout and repeat the request, while
                        // refreshUi(0) always ends the loop. A reply without a timeout ends it at
                        // once.
                        int remainingRetries = 2;
                        do
                        {
                            Log.Debug("Requesting serial numbers for network {0}", networkIndex);
                            WirelessEnvironment.RequestSerialNumbers();
                        } while (refreshUi(remainingRetries--));
                        byte network = networkIndex;
                        ViewModel.dispatcher.Invoke(() => ViewModel.ViewCommands.RecalculateColumnWidths(ViewModel.page, network));

                        Log.Debug("Requests for network {0} finished", networkIndex);
                    }
                }
                catch (Exception ex)
                {
                    ViewModel.ViewCommands.ShowMessageBox(ex);
                }
                finally
                {
                    WirelessEnvironment.ActiveNetwork = savedActiveNetwork;
                    ViewModel.ViewCommands.CursorNormal();
                }
            }

            private bool refreshUi(int remainingRetries)
            {
                // Polls up to nine times and sleeps 150 ms while any request is pending, so a
                // stalled request times out after about 1.35 s. When StateHash changes, the
                // counter restarts and allows eight more polls, which keeps the wait going while
                // the state keeps changing. Returns false as soon as nothing is pending.
                int stateHash = WirelessEnvironment.StateHash;
                for (int i = 0; i < 9; i++)
                {
                    // The empty Invoke at Loaded priority returns only after the dispatcher has
                    // run queued work of higher priority, such as binding and rendering, between
                    // polls.
                    ViewModel.dispatcher.Invoke(() => { }, DispatcherPriority.Loaded);
                    if (WirelessEnvironment.IsChannelsPending 
                        || WirelessEnvironment.IsDevicesPending 
                        || WirelessEnvironment.IsSerialNumbersPending)
                    {
                        Log.Debug("Request pending {0}", i);

                        Thread.Sleep(150);
                    }
                    else
                        return false;

                    if (stateHash != WirelessEnvironment.StateHash)
                    {
                        i = 0;
                        stateHash = WirelessEnvironment.StateHash;
                    }
                }

                Log.Debug("Request timed out; {0} retries left.", remainingRetries);
                
                // On timeout the pending requests are reset; the caller then decides from the
                // returned value whether to ask again.
                WirelessEnvironment.ResetRequests();
     
                return remainingRetries > 0;
            }

            private ICommand setCell;

            public ICommand SetCell
            {
                get { return setCell ?? (setCell = new Command<byte>(setCellExecute)); }
            }

            private void setCellExecute(byte newNetwork)
            {
                // NoNetwork means no network has been selected yet; otherwise channels are requested
                // once more for the old network before switching.
                if (newNetwork != WirelessEnvironment.ActiveNetwork 
                    && WirelessEnvironment.ActiveNetwork != WirelessEnvironment.NoNetwork)
                {
                    WirelessEnvironment.RequestChannels();
                    refreshUi(0);
                }

                // The new network is made active and its channels are requested without waiting;
                // setting ViewModel.ActiveNetwork then updates IsActive for the view.
                WirelessEnvironment.ActiveNetwork = newNetwork;
                WirelessEnvironment.RequestChannels();

                ViewModel.ActiveNetwork = newNetwork;
            }

            private ICommand startRegistration;

            public ICommand StartRegistration
            {
                get { return startRegistration ?? (startRegistration = new Command(startRegistrationExecute)); }
            }

            private void startRegistrationExecute()
            {
                try
                {
                    // Learn mode is flipped before any device call, so the button text and
                    // IsLearning change even if a later step throws.
                    bool learn = !ViewModel.IsLearnMode;
                    ViewModel.IsLearnMode = learn;

                    ViewModel.ViewCommands.CursorWait();

                    if (learn)
                    {
                        // The channel ids of the active network are copied before learn mode
                        // starts and then sent to the environment.
                        var channelIds = new List<byte>(ViewModel.Channels[ViewModel.ActiveNetwork]);
                        
                        Log.Debug("Starting Master Learn");
                        // Start sequence: start master learn, wait 500 ms, set the channels, wait
                        // 500 ms, then request devices and wait in refreshUi.
                        WirelessEnvironment.StartMasterLearn();
                        Thread.Sleep(500);

                        Log.Debug("Setting channels {0}", channelIds.ToStringReadable());
                        WirelessEnvironment.SetChannel(channelIds);
                        Thread.Sleep(500);

                        Log.Debug("Requesting devices");
                        WirelessEnvironment.RequestDevices();

                        refreshUi(0);
                    }
                    else
                    {
                        Log.Debug("Stopping Master Learn");
                        // After stopping, the code waits 1000 ms before requesting serial numbers.
                        WirelessEnvironment.StopMasterLearn();
                        Thread.Sleep(1000);

                        Log.Debug("Requesting serial numbers");
                        WirelessEnvironment.RequestSerialNumbers();

                        refreshUi(0);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is rethrown as a QuaratroException with the same message and the
                    // original as its inner exception; finally still restores the cursor and
                    // recomputes column widths for the active network.
                    throw new QuaratroException(ex.Message, ex);
                }
                finally
                {
                    ViewModel.ViewCommands.CursorNormal();
                    ViewModel.dispatcher.Invoke(() => { ViewModel.ViewCommands.RecalculateColumnWidths(ViewModel.page, ViewModel.ActiveNetwork); });
                }
            }

            private ICommand close;

            public ICommand Close
            {
                get
                {
                    return close ?? (close = new Command<NavigationService>(closeExecute));
                }
            }

            private static void closeExecute(NavigationService navi)
            {
                // UpdateDevices receives the stored wireless device settings, and its result
                // replaces them; the settings are written before navigating back.
                SettingsEngine.Settings.WirelessDevices = WirelessEnvironment.UpdateDevices(SettingsEngine.Settings.WirelessDevices);
                SettingsEngine.Write();
                
                navi.GoBack();
            }
        }
    }
}
