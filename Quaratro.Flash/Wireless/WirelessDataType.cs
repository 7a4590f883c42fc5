namespace Quaratro.Flash.Wireless
{
	/// <summary>
	/// What WirelessDataReceivedEventArgs.Data holds.
	/// </summary>
	public enum WirelessDataType
	{
		Channel,
		Device
	}
}
