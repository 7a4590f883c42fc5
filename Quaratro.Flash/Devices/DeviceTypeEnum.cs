namespace Quaratro.Flash.Devices
{
	/// <summary>
	/// The device type bytes of the radio; they also index Device.deviceTypeNames. A multi-channel
	/// COM device is the default (0), which counts both as a scale and as a stadiometer.
	/// </summary>
	public enum DeviceTypeEnum
	{
		MultiChannel = 0,
		Scale = 1,
		Stadiometer = 2,
		Printer = 3,
		PC = 4,
		BcaTft = 5,
		BcaRed = 6,
		BabyScale = 7,
		NoDevice = 255
	}

	public enum DeviceStatus
	{
		Normal,
		/// <summary>
		/// Its serial number has been asked for and has not come yet.
		/// </summary>
		Requested,
		NotResponding
	}
}
