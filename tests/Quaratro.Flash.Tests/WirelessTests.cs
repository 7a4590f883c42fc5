using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Quaratro.Flash.Devices;
using Quaratro.Flash.Properties;
using Quaratro.Flash.Settings;
using Quaratro.Flash.Wireless;
using Quaratro.Framework.Core;
using Quaratro.Wireless.PcDevice;
using Xunit;

namespace Quaratro.Flash.Tests
{
    /// <summary>
    /// Wireless devices through the radio module stand-in (stubs/Quaratro.Wireless).
    /// </summary>
    public class WirelessTests
    {
        private readonly string moduleFile = Path.Combine(TestFolder.Create(), "module.txt");

        public WirelessTests()
        {
            File.WriteAllText(moduleFile,
                "channels 0 11 12 13\n" +
                "device 0 1 SN-SCALE\n" +
                "device 0 2 SN-STADIOMETER\n" +
                "device 0 7 -\n" +
                "waiting 2 SN-NEW\n");
            // The variable has to be set before Init so that the module reads this file.
            Environment.SetEnvironmentVariable(WirelessPcDevice.SimulationFileVariable, moduleFile);
            WirelessEnvironment.Init();
        }

        private void add(string line)
        {
            // Readings and resets reach the running module as lines appended to its file.
            File.AppendAllText(moduleFile, line + "\n");
        }

        [Fact]
        public void ReadingsOfTheChosenScaleAndStadiometerOfOneCellArrive()
        {
            using (var readings = new Readings())
            {
                var status = DeviceEnvironment.AcceptMeasurement(new Device(DeviceTypeEnum.Scale, 0), new Device(DeviceTypeEnum.Stadiometer, 0));

                Assert.False(status.IsError);
                add("weight 7 3.5");      // the baby scale of the cell was not chosen
                add("weight 1 72.5");
                add("height 2 1.753");
                // Weight has two decimals and height three. The baby-scale weight never reaches
                // Next because only scale 1 was chosen.
                Assert.Equal("72.50 kg", readings.Next());
                Assert.Equal("1.753 m", readings.Next());
            }
        }

        [Fact]
        public void MissingModuleIsReportedWithTheRetryHint()
        {
            using (var readings = new Readings())
            {
                // Cleared before the reset, so the re-initialisation cannot find the module again.
                Environment.SetEnvironmentVariable(WirelessPcDevice.SimulationFileVariable, null);
                add("reset");
                // The reset is passed on as a null quantity, which the main page shows as the
                // missing module.
                Assert.Equal("null", readings.Next());
                // Waiting here keeps AcceptMeasurement from seeing the module still initialised.
                Wait.Until(() => !WirelessEnvironment.IsInitialized);

                var status = DeviceEnvironment.AcceptMeasurement(new Device(DeviceTypeEnum.Scale, 1), null);

                Assert.Equal(Resources.Wireless_WL_module_not_found, status.PopupError);
                Assert.Equal(Resources.Wireless_WL_module_not_found + "\n" + Resources.Wireless_Click_here_for_retry, status.ScaleError);
                // No stadiometer was asked for, so only the scale and the popup carry the error.
                Assert.Null(status.StadiometerError);
            }
        }

        [Fact]
        public void SetUpFindsTheCellsDevicesRegistersNewOnesAndMergesThemIntoTheSettings()
        {
            var received = new ConcurrentQueue<WirelessDataReceivedEventArgs>();
            EventHandler<WirelessDataReceivedEventArgs> handler = (sender, e) => received.Enqueue(e);
            WirelessEnvironment.WirelessDataReceived += handler;
            try
            {
                // Refresh of cell 0: channels, devices, serial numbers.
                WirelessEnvironment.ActiveNetwork = 0;
                // Each request is awaited before the next. The serial numbers arrive as a later
                // device event, which is why the last one is read.
                WirelessEnvironment.RequestChannels();
                Wait.Until(() => !WirelessEnvironment.IsChannelsPending);
                WirelessEnvironment.RequestDevices();
                Wait.Until(() => !WirelessEnvironment.IsDevicesPending);
                WirelessEnvironment.RequestSerialNumbers();
                Wait.Until(() => !WirelessEnvironment.IsSerialNumbersPending);

                Assert.Equal(new byte[] { 11, 12, 13 }, received.First(e => e.DataType == WirelessDataType.Channel).Data.Cast<byte>());
                var cell0 = received.Last(e => e.DataType == WirelessDataType.Device).Data.Cast<Device>();
                // Device 7 answered "-", which shows as no response and NotResponding.
                Assert.Equal(new[] { "SN-SCALE", "SN-STADIOMETER", Resources.Device_SerialNumberAndStatus_no_response },
                    cell0.Select(d => d.SerialNumberAndStatus));
                Assert.Equal(DeviceStatus.NotResponding, cell0.Last().Status);

                // Registration in cell 1: learn mode, then the channels are set.
                WirelessEnvironment.ActiveNetwork = 1;
                WirelessEnvironment.StartMasterLearn();
                WirelessEnvironment.SetChannel(new List<byte> { 21, 22, 23 });
                // One device in cell 1 means the registration took place. The devices request it
                // set off must end before learn mode stops.
                Wait.Until(() => received.Any(e => e.DataType == WirelessDataType.Device && e.ActiveNetwork == 1 && e.Data.Count == 1));
                Wait.Until(() => !WirelessEnvironment.IsDevicesPending);
                WirelessEnvironment.StopMasterLearn();

                // Closing the set-up merges the measuring devices into the settings, keeping the
                // COM devices and the chosen scale.
                PersistorConfiguration.Folder = TestFolder.Create();
                // A fresh folder makes the merge start from these settings only.
                SettingsEngine.PersistorSettings = new Persistor<SettingsStore>("FlashSettings.xml");
                var settings = SettingsEngine.Settings;
                settings.Devices = new Devices.Devices(new[] { new Device(DeviceTypeEnum.Scale, 0), new Device(DeviceTypeEnum.Scale, 4, true), new Device(DeviceTypeEnum.Printer, 2) });
                settings.SelectedScale = 1;

                settings.WirelessDevices = WirelessEnvironment.UpdateDevices(settings.WirelessDevices);

                // The non-responding device and the newly registered one have no serial number.
                Assert.Equal(new[] { "Scale 0:SN-SCALE", "Stadiometer 0:SN-STADIOMETER", "Baby scale 0:", "Stadiometer 1:" },
                    settings.WirelessDevices.Select(d => d.DeviceTypeName + " " + d.NetworkId + ":" + d.SerialNumber));
                Assert.Single(settings.ComDevices);
                // The selected index must still point to the COM scale after the merge.
                Assert.Equal(new Device(DeviceTypeEnum.Scale, 4, true), settings.Scales.ElementAt(settings.SelectedScale));
            }
            finally
            {
                WirelessEnvironment.WirelessDataReceived -= handler;
                // Clears pending flags that a failed wait would leave for the next test.
                WirelessEnvironment.ResetRequests();
            }
        }

        [Fact]
        public void DeviceChangeWhileDevicesArePendingIsAnsweredByThatRequest()
        {
            var received = new ConcurrentQueue<WirelessDataReceivedEventArgs>();
            EventHandler<WirelessDataReceivedEventArgs> handler = (sender, e) =>
            {
                received.Enqueue(e);
                if (e.DataType == WirelessDataType.Channel)
                {
                    // On the module's thread, so the change event of the registration is handled
                    // while the devices request below is outstanding.
                    WirelessEnvironment.StartMasterLearn();
                    WirelessEnvironment.SetChannel(new List<byte> { 21, 22, 23 });
                    WirelessEnvironment.RequestDevices();
                }
            };
            WirelessEnvironment.WirelessDataReceived += handler;
            try
            {
                WirelessEnvironment.ActiveNetwork = 1;
                WirelessEnvironment.RequestChannels();

                Wait.Until(() => received.Any(e => e.DataType == WirelessDataType.Device));
                Wait.Until(() => !WirelessEnvironment.IsDevicesPending);
                // Only one device event arrives, because the registration's change is answered by
                // the outstanding request.
                Assert.Equal(new[] { "Stadiometer 1" }, received.Single(e => e.DataType == WirelessDataType.Device).Data.Cast<Device>()
                    .Select(d => d.DeviceTypeName + " " + d.NetworkId));
            }
            finally
            {
                // Learn mode was started in the handler, so it is stopped here even on failure.
                WirelessEnvironment.StopMasterLearn();
                WirelessEnvironment.WirelessDataReceived -= handler;
                WirelessEnvironment.ResetRequests();
            }
        }
    }
}
