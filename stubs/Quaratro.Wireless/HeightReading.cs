// Stand-in for the driver of the PC radio module (a device), written from the calls that the Flash
// program makes.
namespace Quaratro.Wireless
{
    /// <summary>
    /// A height reported by a wireless stadiometer.
    /// </summary>
    public class HeightReading
    {
        public HeightReading(double meterRounded, byte transmitterIdB)
        {
            MeterRounded = meterRounded;
            TransmitterIdB = transmitterIdB;
        }

        /// <summary>
        /// The height in metres, rounded to the millimetre.
        /// </summary>
        public double MeterRounded { get; private set; }

        /// <summary>
        /// The device type byte of the transmitting stadiometer.
        /// </summary>
        public byte TransmitterIdB { get; private set; }
    }
}
