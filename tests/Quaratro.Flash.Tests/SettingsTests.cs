/*
 * Tests settings persistence and editing. SettingsEngine and PersistorConfiguration are static, so
 * each test first calls FreshSettings to get an empty folder. A round trip writes through
 * SettingsEngine and then installs a new Persistor, so Settings comes from the file. The device
 * test checks that replacing the COM or wireless devices keeps the other kind. It also checks that
 * the selected indices still point at the same objects. The editor test shows edits staying in
 * Current until Apply.
 */
using System.Linq;
using Quaratro.EmrContract.Measurements;
using Quaratro.Flash.Devices;
using Quaratro.Flash.EmrInterface;
using Quaratro.Flash.Settings;
using Quaratro.Framework.Core;
using Xunit;

namespace Quaratro.Flash.Tests
{
    /// <summary>
    /// FlashSettings.xml through SettingsEngine, the device lists of the settings and the editor of
    /// the settings pages.
    /// </summary>
    public class SettingsTests
    {
        /// <summary>
        /// Redirects the static folder and replaces the persistor, so the returned settings belong
        /// to a folder with no file yet. The editor test relies on their defaults: ShowGender true,
        /// font size 18.
        /// </summary>
        private static SettingsStore FreshSettings()
        {
            PersistorConfiguration.Folder = TestFolder.Create();
            SettingsEngine.PersistorSettings = new Persistor<SettingsStore>("FlashSettings.xml");
            return SettingsEngine.Settings;
        }

        [Fact]
        public void SettingsAreWrittenToTheFlashFolderAndReadBack()
        {
            var settings = FreshSettings();
            settings.Devices = new Devices.Devices(new[]
            {
                new Device(DeviceTypeEnum.Scale, 3, true) { Model = 2, Description = "Front desk" },
                new Device(DeviceTypeEnum.Scale, 0) { SerialNumber = "SN-SCALE" },
                new Device(DeviceTypeEnum.Stadiometer, 1) { SerialNumber = "SN-STADIOMETER" }
            });
            // The readback expects index 1 of Scales to be the COM scale "Front desk".
            settings.SelectedScale = 1;
            settings.SelectedStadiometer = 0;
            settings.UnitWeight = MassUnit.StoneFraction;
            settings.UnitHeight = LengthUnit.FootInches;
            settings.ShowId = settings.ShowFirstName = settings.ShowSurname = settings.ShowDateOfBirth = settings.ShowGender = false;
            settings.MeasurementFontSizePx = 40;
            settings.WindowWidth = 800.5;
            settings.WindowHeight = 600;
            settings.Password = "secret";
            settings.IsStartAutomatically = settings.IsShowInTaskbarWhenMinimized = settings.IsAutosend = settings.DevicesExpanded = true;
            settings.ModuleEngine.SetDescriptorList(new[] { new ModuleDescriptor("Emr", "/m/Emr.sem.dll", "Emr.Module", "EMR") });

            SettingsEngine.Write();
            // A new persistor makes the next Settings a separate object read from the file, as
            // NotSame checks.
            SettingsEngine.PersistorSettings = new Persistor<SettingsStore>("FlashSettings.xml");
            var read = SettingsEngine.Settings;

            Assert.NotSame(settings, read);
            // Devices and ModuleEngine are checked by their content further down.
            foreach (var property in settings.XmlProperties.Where(p => p.Name != "Devices" && p.Name != "ModuleEngine"))
            {
                Assert.Equal(property.GetValue(settings), property.GetValue(read));
            }
            // The COM scale keeps its description and has no serial number. The wireless devices
            // come back with default descriptions and model 0.
            Assert.Equal(new[] { "Front desk 2 ", "Scale 0 0 SN-SCALE", "Stadiometer 1 0 SN-STADIOMETER" },
                read.Devices.Select(d => d.Description + " " + d.Model + " " + d.SerialNumber));
            Assert.Equal("Front desk", read.Scales.ElementAt(read.SelectedScale).Description);
            Assert.Equal("SN-STADIOMETER", read.Stadiometers.ElementAt(read.SelectedStadiometer).SerialNumber);
            Assert.Equal("/m/Emr.sem.dll", read.ModuleEngine.DescriptorList.Single().FilePath);
        }

        [Fact]
        public void NewDevicesOfOneKindKeepTheOtherKindAndTheSelectedScaleAndStadiometer()
        {
            var settings = FreshSettings();
            var comScale = new Device(DeviceTypeEnum.Scale, 3, true);
            var stadiometer = new Device(DeviceTypeEnum.Stadiometer, 2);
            // The selections 1 and 0 are expected to mean comScale and stadiometer here and after
            // every change below.
            settings.Devices = new Devices.Devices(new[] { comScale, new Device(DeviceTypeEnum.Scale, 2), stadiometer });
            settings.SelectedScale = 1;
            settings.SelectedStadiometer = 0;

            // Devices that sort before the chosen ones move them down the lists.
            settings.WirelessDevices = settings.WirelessDevices.Concat(new[] { new Device(DeviceTypeEnum.Scale, 0), new Device(DeviceTypeEnum.Stadiometer, 1) });

            // Replacing the wireless devices leaves the COM devices as they were.
            Assert.Equal(new[] { comScale }, settings.ComDevices);
            // The indices were shifted so they still pick the same objects.
            Assert.Same(comScale, settings.Scales.ElementAt(settings.SelectedScale));
            Assert.Same(stadiometer, settings.Stadiometers.ElementAt(settings.SelectedStadiometer));

            settings.ComDevices = settings.ComDevices.Concat(new[] { new Device(DeviceTypeEnum.Scale, 1, true) });

            // The four are the two earlier wireless devices and the two added ones.
            Assert.Equal(4, settings.WirelessDevices.Count());
            Assert.Same(comScale, settings.Scales.ElementAt(settings.SelectedScale));
            Assert.Same(stadiometer, settings.Stadiometers.ElementAt(settings.SelectedStadiometer));
        }

        [Fact]
        public void EditsOfTheSettingsPageReachTheSettingsOnlyOnApply()
        {
            var settings = FreshSettings();
            settings.Password = "old";
            SettingsEngine.Write();
            SettingsEngine.PersistorSettings = new Persistor<SettingsStore>("FlashSettings.xml");
            // The editor wraps the settings just read from the file, so it starts clean.
            var editor = new EditableSettingsStore(SettingsEngine.Settings);
            Assert.False(editor.IsDirty);

            editor.Current.Password = "new";
            editor.Current.ShowGender = false;
            editor.Current.MeasurementFontSizePx = 30;

            Assert.True(editor.IsDirty);
            // Until Apply, the original keeps the saved password and the defaults.
            Assert.Equal(new object[] { "old", true, 18 }, new object[] { editor.Original.Password, editor.Original.ShowGender, editor.Original.MeasurementFontSizePx });

            editor.Apply();

            // Apply writes into the very object SettingsEngine holds, not into a copy.
            Assert.Same(SettingsEngine.Settings, editor.Original);
            Assert.Equal(new object[] { "new", false, 30 }, new object[] { editor.Original.Password, editor.Original.ShowGender, editor.Original.MeasurementFontSizePx });
            // After Apply, Current and Original agree again.
            Assert.False(editor.IsDirty);
        }
    }
}
