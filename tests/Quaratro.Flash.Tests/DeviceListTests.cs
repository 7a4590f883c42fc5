/*
 * Checks the device lists on the model side. Devices.Update merges one cell's report into the
 * whole list. EditableDevices holds edits until Apply and refuses a port that another COM device
 * already uses. DeviceErrorStatus.Add merges error texts. Each test builds its own lists and
 * touches no static state.
 */
using System.Linq;
using Quaratro.Flash.Devices;
using Quaratro.Framework.Core;
using Xunit;

namespace Quaratro.Flash.Tests
{
    /// <summary>
    /// The device lists that the device settings and the wireless set-up edit.
    /// </summary>
    public class DeviceListTests
    {
        [Fact]
        public void UpdateOfOneCellAddsKeepsTheSerialNumberRemovesTheMissingAndOrders()
        {
            // The baby scale with network id 1 carries SN-OTHER-CELL and is expected to come
            // through the update for cell 0 unchanged.
            var devices = new Devices.Devices(new[]
            {
                new Device(DeviceTypeEnum.BabyScale, 1) { SerialNumber = "SN-OTHER-CELL" },
                new Device(DeviceTypeEnum.Stadiometer, 0),
                new Device(DeviceTypeEnum.Scale, 0) { SerialNumber = "SN-1" }
            });

            // The report for cell 0 has the scale without a serial number, plus a requested baby
            // scale, and leaves out the stadiometer.
            devices.Update(new[] { new Device(DeviceTypeEnum.Scale, 0), new Device(DeviceTypeEnum.BabyScale, 0) { Status = DeviceStatus.Requested } }, 0);

            // The scale keeps SN-1 although the report has none. The stadiometer is gone. The
            // requested baby scale comes in as Normal with no serial number, hence the double
            // space. The added device ends up last.
            Assert.Equal(new[] { "Scale 0 SN-1 Normal", "Baby scale 1 SN-OTHER-CELL Normal", "Baby scale 0  Normal" },
                devices.Select(d => d.DeviceTypeName + " " + d.NetworkId + " " + d.SerialNumber + " " + d.Status));
        }

        [Fact]
        public void ApplyWritesEditsRemovalsAndAdditionsBack()
        {
            // The third argument makes a COM device whose network id is the port number, as the
            // expected "Scale COM4" and "Scale COM6" descriptions show.
            var com3 = new Device(DeviceTypeEnum.Scale, 3, true);
            var com4 = new Device(DeviceTypeEnum.Scale, 4, true);
            var devices = new Devices.Devices(new[] { com3, com4 });
            var editable = new EditableDevices(devices);

            editable.RemoveAt(0);
            // After RemoveAt(0), index 0 is the COM4 device's editable entry, so both edits go to
            // it.
            editable[0].Description = "Front desk";
            editable[0].NetworkId = 5;
            editable.Add(new Device(DeviceTypeEnum.Scale, 6, true));
            // The edits stay in the editable entry: com4 keeps its own description until Apply.
            Assert.Equal("Scale COM4", com4.Description);
            Assert.True(editable.IsDirty);

            editable.Apply(devices);

            // Apply drops COM3, writes the description and id 5 into the COM4 device, and adds the
            // COM6 device with its default description.
            Assert.Equal(new[] { "Front desk 5", "Scale COM6 6" }, devices.Select(d => d.Description + " " + d.NetworkId));
            Assert.False(editable.IsDirty);
        }

        [Fact]
        public void PortOfAnotherComDeviceIsRefused()
        {
            var editable = new EditableDevices(new[] { new Device(DeviceTypeEnum.Scale, 3, true), new Device(DeviceTypeEnum.Scale, 4, true) });

            // Setting the second device's port to the first one's port throws.
            var ex = Assert.Throws<QuaratroException>(() => editable[1].NetworkId = 3);

            Assert.Equal("The port COM3 is already in use", ex.Message);
            // Besides being thrown, the message stays on the entry as its error text.
            Assert.Equal(new[] { ex.Message }, editable[1].GetErrorTexts());
        }

        [Fact]
        public void ErrorStatusesMergeLineByLineAndStayEmptyWithoutText()
        {
            var status = new DeviceErrorStatus { ScaleError = "COM3 missing" };

            // Add joins a text to an existing one with a newline and takes a text as it stands
            // where there was none.
            status.Add(new DeviceErrorStatus { ScaleError = "WL: no module", StadiometerError = "WL: no module", PopupError = "WL: no module" });

            Assert.Equal("COM3 missing\nWL: no module", status.ScaleError);
            Assert.Equal("WL: no module", status.StadiometerError);
            Assert.Equal("WL: no module", status.PopupError);
            var none = new DeviceErrorStatus();
            // With no text on either side, the merge produces no error.
            none.Add(new DeviceErrorStatus());
            Assert.False(none.IsError);
        }
    }
}
