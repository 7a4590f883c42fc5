/*
 * Drives the serial code through SerialLine, where bytes written to the device end reach the port
 * the program opens. The first tests go through DeviceEnvironment.AcceptMeasurement and collect
 * raised quantities with Readings. Each of them ends by accepting no devices before the line is
 * disposed. The theory opens a SerialReceiver directly and reads one quantity from the written
 * bytes. The ports are distinct per test except in the theory, and no line is started for 209.
 */
using Quaratro.Flash.Devices;
using Quaratro.Flash.Serial;
using Xunit;

namespace Quaratro.Flash.Tests
{
    /// <summary>
    /// COM scales and stadiometers on the serial line stand-in.
    /// </summary>
    public class SerialTests
    {
        // A weight frame of 070.50 kg and a height frame of 1.753 m, with their CRCs.
        private static readonly string weightFrame = SerialLine.Frame("A10705000000", "99");
        private static readonly string heightFrame = SerialLine.Frame("A417530100", "F5");

        [Fact]
        public void ComScaleReadingFillsTheWeightAndAHeightOnItsPortIsDropped()
        {
            // The frames arrive height first, and only the weight must come through.
            using (var line = new SerialLine(201))
            using (var readings = new Readings())
            {
                // Only a scale is accepted; the null stadiometer means no height is wanted.
                var status = DeviceEnvironment.AcceptMeasurement(new Device(DeviceTypeEnum.Scale, 201, true), null);

                Assert.False(status.IsError);
                // If the height were passed on, Next would return it instead of the weight.
                line.Write(heightFrame + weightFrame);
                Assert.Equal("70.50 kg", readings.Next());
                // Accepting no devices ends the measurement before the line goes away.
                DeviceEnvironment.AcceptMeasurement(null, null);
            }
        }

        [Fact]
        public void MultiChannelDeviceGivesWeightAndHeightFromOnePort()
        {
            using (var line = new SerialLine(202))
            using (var readings = new Readings())
            {
                var device = new Device(DeviceTypeEnum.Scale, 202, true);
                // Model 764 is set through an EditableDevice, checked against an empty list; the
                // test relies on this model for one port to give both quantities.
                new EditableDevice(device, new EditableDevices(new Device[0])).Model = 764;

                // The same device is passed as both scale and stadiometer.
                Assert.False(DeviceEnvironment.AcceptMeasurement(device, device).IsError);
                line.Write(weightFrame + heightFrame);
                Assert.Equal("70.50 kg", readings.Next());
                // Both quantities arrive in the order their frames were written.
                Assert.Equal("1.753 m", readings.Next());
                DeviceEnvironment.AcceptMeasurement(null, null);
            }
        }

        [Fact]
        public void SingleChannelComStadiometerGivesTheHeight()
        {
            using (var line = new SerialLine(203))
            using (var readings = new Readings())
            {
                Assert.False(DeviceEnvironment.AcceptMeasurement(null, new Device(DeviceTypeEnum.Stadiometer, 203, true)).IsError);
                line.Write(heightFrame);
                Assert.Equal("1.753 m", readings.Next());
                DeviceEnvironment.AcceptMeasurement(null, null);
            }
        }

        [Fact]
        public void PortThatDoesNotExistGivesTheScaleItsError()
        {
            // No line runs for port 209, so opening fails. The error falls on the scale alone, and
            // the popup shows the same text.
            var status = DeviceEnvironment.AcceptMeasurement(new Device(DeviceTypeEnum.Scale, 209, true), null);

            Assert.NotNull(status.ScaleError);
            Assert.Null(status.StadiometerError);
            Assert.Equal(status.ScaleError, status.PopupError);
        }

        /// <summary>
        /// Each row pairs the raw bytes with the expected reading, or null where ReadQuantity gives
        /// no quantity.
        /// </summary>
        [Theory]
        [InlineData("\u0002A10705000000" + "99\r\n\u0003", "70.50 kg")]           // correct CRC
        [InlineData("\u0002A10705000000" + "98\r\n\u0003", null)]                 // wrong CRC
        [InlineData("\u0002A10705000000" + "00\r\n\u0003", "70.50 kg")]           // CRC 00: not checked
        [InlineData("\u0002A10705000000" + "9Z\r\n\u0003", null)]                 // CRC not hex
        [InlineData("\u0002A107050000Z0" + "99\r\n\u0003", null)]                 // data not hex
        [InlineData("xy\r\n\u0003" + "\u0002A10705000000" + "99\r\n\u0003", "70.50 kg")] // bytes before STX
        [InlineData("\u0002A10000" + "\u0002A10705000000" + "99\r\n\u0003", "70.50 kg")] // overflow: next STX
        [InlineData("\u0002A107050A0000" + "00\r\n\u0003", null)]                 // unknown DISPTYPE
        [InlineData("\u0002A417530100" + "F5\r\n\u0003", "1.753 m")]             // height DISPTYPE 01: metres
        [InlineData("\u0002A451000200" + "00\r\n\u0003", "1.778 m")]              // 02: 5'10.0" in feet and inches
        [InlineData("\u0002A470250300" + "00\r\n\u0003", "1.784 m")]              // 03: 70.25" in inches
        public void FramesAreReadByTheirRules(string bytes, string expected)
        {
            // Every row reuses port 210; rows run one at a time and each line is disposed before
            // the next.
            using (var line = new SerialLine(210))
            using (var port = new SerialReceiver(false))
            {
                port.Open(new Device(DeviceTypeEnum.Scale, 210, true), true);
                line.Write(bytes);
                // Waits until every byte is buffered, so one ReadQuantity call sees the whole
                // input.
                Wait.Until(() => port.BytesToRead >= bytes.Length);

                var quantity = port.ReadQuantity();

                Assert.Equal(expected, quantity == null ? null : quantity.ToString());
            }
        }
    }
}
