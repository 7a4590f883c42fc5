// Stand-in for the driver of the PC radio module (a device), written from the calls that the Flash
// program makes.
using System;

namespace Quaratro.Wireless.PcDevice
{
    /// <summary>
    /// No radio module is attached (here: no simulation file is set up).
    /// </summary>
    [Serializable]
    public class WirelessModulNotFoundException : Exception
    {
        public WirelessModulNotFoundException(string message)
            : base(message)
        {
        }
    }
}
