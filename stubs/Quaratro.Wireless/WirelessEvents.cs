// Stand-in for the driver of the PC radio module (a device), written from the calls that the Flash
// program makes: the events the module reports.
namespace Quaratro.Wireless.PcDevice
{
    public enum WIRELESS_EVENT
    {
        WE_NETWORK_ID,
        WE_CHANNEL,
        WE_CONNECTED_DEVICE,
        WE_SERIAL_NUMBER,
        WE_WEIGHT,
        WE_HEIGHT,
        WE_INTERNAL_EVENT
    }

    public enum INTERNAL_WIRELESS_EVENT
    {
        WE_WIRELESS_LEARN_START,
        WE_WIRELESS_LEARN_START_PROGRESS,
        WE_WIRELESS_LEARN_WARNING,
        WE_WIRELESS_LEARN_NO_RESPONSE,
        WE_WIRELESS_LEARN_RESPONSE,
        WE_WIRELESS_LEARN_RESPONSE_SUCCESS,
        WE_WIRELESS_LEARN_RESPONSE_FAIL,
        WE_WIRELESS_LO_BAT,
        WE_WIRELESS_DEVICE_CHANGED,
        WE_SERIAL_NUMBER_ERROR,
        WE_DEVICE_RESET
    }
}
