/*
 * Wraps one wireless PC device in static state: the active network, a channel list and a device
 * list for each network, and request flags. Request methods set a pending flag and send the
 * request. dev_DataReceived drains the device's event queue, stores solicited replies under the
 * active network, clears the flag and raises WirelessDataReceived. Serial numbers are fetched one
 * device at a time, and each reply or error starts the next request. AcceptMeasurement picks the
 * network and the device types whose weight or height readings are passed on through
 * WirelessQuantityReceived; readings from other types are only logged.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Quaratro.EmrContract.Measurements;
using Quaratro.Flash.Devices;
using Quaratro.Flash.Helpers;
using Quaratro.Flash.Properties;
using Quaratro.Framework.Core;
using Quaratro.Framework.Logging;
using Quaratro.Wireless;
using Quaratro.Wireless.PcDevice;

#endregion Using Directives

namespace Quaratro.Flash.Wireless
{
	public static class WirelessEnvironment
	{
		public const int CntChannels = 3;
		public const int CntNetworks = 3;
		public const Byte NoNetwork = 255;
		static readonly WirelessPcDevice dev;
		static Byte activeNetwork = NoNetwork;
		/// <summary>
		/// Indexed by network ID; each entry stays null until a solicited channel reply arrives for
		/// that network.
		/// </summary>
		static readonly List<Byte>[] cChannels = new List<Byte>[CntNetworks];
		static readonly Devices.Devices[] wirelessDevices = new[] { new Devices.Devices(), new Devices.Devices(), new Devices.Devices() };

		public static Boolean IsChannelsPending { get; private set; }

		public static Boolean IsDevicesPending { get; private set; }
		static EventHandler<WirelessDataReceivedEventArgs> wirelessDataReceived;
		static EventHandler<QuantityReceivedEventArgs> wirelessQuantityReceived;
		static DeviceTypeEnum deviceTypeWeight = DeviceTypeEnum.NoDevice;
		static DeviceTypeEnum deviceTypeHeight = DeviceTypeEnum.NoDevice;
		/// <summary>
		/// Index of the device whose serial number is awaited during a walk; -1 means no walk is
		/// running.
		/// </summary>
		static Int32 snRequested = -1;

		public static event EventHandler<WirelessDataReceivedEventArgs> WirelessDataReceived
		{
			// On a static accessor, Synchronized locks on the type, so concurrent subscribe and
			// unsubscribe calls do not lose handlers.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				wirelessDataReceived += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				wirelessDataReceived -= value;
			}
		}

		public static event EventHandler<QuantityReceivedEventArgs> WirelessQuantityReceived
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				wirelessQuantityReceived += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				wirelessQuantityReceived -= value;
			}
		}

		public static Boolean IsSerialNumbersPending => snRequested >= 0;

		public static void ResetRequests()
		{
			IsChannelsPending = false;
			IsDevicesPending = false;
			snRequested = -1;
		}

		/// <summary>
		/// The serial index goes in the low eight bits (255 while no walk runs), the channel flag in
		/// bit 8 and the devices flag in bit 9. For example, index 2 with channels pending gives
		/// 2 | 256 = 258.
		/// </summary>
		public static Int32 StateHash => (snRequested & 0xFF) | (IsChannelsPending ? 1 << 8 : 0) | (IsDevicesPending ? 1 << 9 : 0);

		public static Byte ActiveNetwork
		{
			get
			{
				return activeNetwork;
			}
			set
			{
				// Setting NoNetwork only records the value. Any other value initializes the device
				// if needed and is refused while a request is pending, because replies are filed
				// under activeNetwork and would land in another network's slot. A missing module
				// becomes a QuaratroException whose message AcceptMeasurement checks for.
				if (value != NoNetwork)
					try
					{
						if (!IsInitialized)
							Init();
						if (IsChannelsPending)
							throw new InvalidOperationException("Channel request pending");
						if (IsDevicesPending)
							throw new InvalidOperationException("Devices request pending");
						dev.SetNetworkId(value);
					}
					catch (WirelessModulNotFoundException)
					{
						throw new QuaratroException(Resources.Wireless_WL_module_not_found);
					}
				activeNetwork = value;
				Log.Debug("ActiveNetwork set {0}", value);
			}
		}

		static WirelessEnvironment()
		{
			// The only device instance; its DataReceived notifications drive all reply handling
			// below.
			dev = new WirelessPcDevice(',');
			dev.DataReceived += dev_DataReceived;
		}

		public static void Init()
		{
			dev.InitWireless();
			// Set only after InitWireless returns, so a failed start is tried again on the next
			// ActiveNetwork set. A WE_DEVICE_RESET event clears it.
			IsInitialized = true;
		}

		public static Boolean IsInitialized
		{
			get;
			private set;
		}

		static void onWirelessDataReceived(WirelessDataType dataType)
		{
			// Copying the delegate first keeps a concurrent unsubscribe from nulling it between
			// the check and the call.
			var handler = wirelessDataReceived;
			if (handler != null)
				handler(
					null,
					new WirelessDataReceivedEventArgs
						{
							DataType = dataType,
							Data = dataType == WirelessDataType.Device
								? (IList) wirelessDevices[activeNetwork]
								: cChannels[activeNetwork],
							ActiveNetwork = activeNetwork
						});
		}

		static void onWirelessQuantityReceived(IQuantity quantity)
		{
			var handler = wirelessQuantityReceived;
			if (handler != null)
				handler(null, new QuantityReceivedEventArgs { Quantity = quantity });
		}

		public static void ConfigureNetwork()
		{
			dev.RequestNetworkId();
		}

		static void dev_DataReceived(Object sender, EventArgs e)
		{
			// Loops until the queue is empty, so one notification can handle several queued
			// events.
			while (!dev.IsEmpty())
			{
				var @event = dev.GetEvent();
				Log.Debug("Event receiving: {0} ActiveNetwork: {1}", @event, activeNetwork);
				switch (@event)
				{
					case WIRELESS_EVENT.WE_NETWORK_ID:
						try
						{
							activeNetwork = dev.GetNetworkId();
							Log.Debug("\tNetwork ID: {0}", activeNetwork);
						}
						catch (Exception ex)
						{
							Log.Error("Exception getting network ID:\n{0}", ex.Message);
						}
						break;

					case WIRELESS_EVENT.WE_CHANNEL:
						// Replies are stored only while a request is pending. The flag is cleared
						// after the handlers run, and stays set if reading the reply throws.
						if (IsChannelsPending)
						{
							try
							{
								cChannels[activeNetwork] = dev.GetChannel();
								foreach (var channel in cChannels[activeNetwork])
									Log.Debug("\tChannel: {0}", channel);
								onWirelessDataReceived(WirelessDataType.Channel);
								IsChannelsPending = false;
							}
							catch (Exception ex)
							{
								Log.Error("Exception getting channel:\n{0}", ex.Message);
							}
						}
						else
							Log.Debug("Unsolicited event: {0} Data: {1}", @event, dev.GetChannel().ToStringReadable());
						break;

					case WIRELESS_EVENT.WE_CONNECTED_DEVICE:
						if (IsDevicesPending)
						{
							try
							{
								var devices = dev.GetConnectedDevices();
								Log.Debug("\tGot devices: {0}", devices.ToStringReadable());
								// The new devices are tagged with the active network and merged
								// into the existing object through Update, so lists already handed
								// out stay the same object.
								wirelessDevices[activeNetwork].Update(new Devices.Devices(devices, activeNetwork), activeNetwork);
								onWirelessDataReceived(WirelessDataType.Device);
								IsDevicesPending = false;
							}
							catch (Exception ex)
							{
								Log.Error("Exception getting connected devices:\n{0}", ex.Message);
							}
						}
						else
							Log.Debug("Unsolicited event: {0} Data: {1}", @event, dev.GetConnectedDevices().ToStringReadable());
						break;

					case WIRELESS_EVENT.WE_SERIAL_NUMBER:
						try
						{
							var serialNumber = dev.GetSerialNumber();
							serialNumberReceived(serialNumber);
						}
						catch (Exception ex)
						{
							Log.Error("Exception getting serial number:\n{0}", ex.Message);
						}
						break;

					case WIRELESS_EVENT.WE_WEIGHT:
						var weightString = dev.GetWeightString();
						Log.Debug("\tWeight received: {0}/{1}", weightString[0], weightString[1]);
						// Passed on only from the device type chosen by AcceptMeasurement; until
						// then it is NoDevice.
						if (weightString.GetDeviceType() != deviceTypeWeight)
							Log.Debug("\tUnsolicited weight received from {0}", weightString.GetDeviceType());
						else
							onWirelessQuantityReceived(new Mass(weightString.GetString()));
						break;

					case WIRELESS_EVENT.WE_HEIGHT:
						var height = dev.GetHeightObject();
						Log.Debug("\tHeight received: {0} m", height.MeterRounded);
						if (height.TransmitterIdB != (Byte) deviceTypeHeight)
							Log.Debug("\tUnsolicited height received from {0}", (DeviceTypeEnum) height.TransmitterIdB);
						else
							onWirelessQuantityReceived(new Length(height.MeterRounded));
						break;

					case WIRELESS_EVENT.WE_INTERNAL_EVENT:
						var internalEvent = dev.GetInternalEvent();
						Log.Debug("\tInternal event received: {0}", internalEvent);
						switch (internalEvent)
						{
							case INTERNAL_WIRELESS_EVENT.WE_WIRELESS_LEARN_START:
							case INTERNAL_WIRELESS_EVENT.WE_WIRELESS_LEARN_START_PROGRESS:
							case INTERNAL_WIRELESS_EVENT.WE_WIRELESS_LEARN_WARNING:
							case INTERNAL_WIRELESS_EVENT.WE_WIRELESS_LEARN_NO_RESPONSE:
							case INTERNAL_WIRELESS_EVENT.WE_WIRELESS_LEARN_RESPONSE:
							case INTERNAL_WIRELESS_EVENT.WE_WIRELESS_LEARN_RESPONSE_SUCCESS:
							case INTERNAL_WIRELESS_EVENT.WE_WIRELESS_LEARN_RESPONSE_FAIL:
							case INTERNAL_WIRELESS_EVENT.WE_WIRELESS_LO_BAT:
								break;
							case INTERNAL_WIRELESS_EVENT.WE_WIRELESS_DEVICE_CHANGED:
								// Asked again only when no devices request is outstanding, whose answer
								// comes after this event.
								if (!IsDevicesPending)
									RequestDevices();
								break;
							case INTERNAL_WIRELESS_EVENT.WE_SERIAL_NUMBER_ERROR:
								// Treated as a reply with no data, so the awaited device is marked
								// NotResponding and the walk moves on.
								serialNumberReceived(null);
								break;
							case INTERNAL_WIRELESS_EVENT.WE_DEVICE_RESET:
								IsInitialized = false;
								// A null quantity is raised on reset, so WirelessQuantityReceived
								// handlers must accept null.
								onWirelessQuantityReceived(null);
								break;
						}
						break;

					default:
						break;
				}
				Log.Debug("Event received: {0} ActiveNetwork: {1}", @event, activeNetwork);
			}
		}

		static void serialNumberReceived(String[] reply)
		{
			// Replies that arrive when no walk is running are logged and dropped.
			if (snRequested < 0)
			{
				Log.Debug("SerialNumber Network {0} - unsolicited reception: {1}", activeNetwork, reply.ToStringReadable());
				return;
			}
			var device = wirelessDevices[activeNetwork][snRequested];
			var actualDeviceType = reply.GetDeviceType();
			Log.Debug(
				"SerialNumber received (requested for Network {0}, Device {1}): {2}",
				activeNetwork,
				device.DeviceType,
				reply == null
					? "Not responding"
					: reply.ToStringReadable());
			// A reply from a different device type is ignored, and the walk keeps waiting on the
			// same index.
			if (reply != null && device.DeviceType != actualDeviceType)
			{
				Log.Debug(
				"\tThe serial number received comes from an unsolicited device ({0}) and will be ignored. Still awaiting serial number from device {1}.",
				actualDeviceType,
				device.DeviceType);
				return;
			}
			if (reply == null)
				device.Status = DeviceStatus.NotResponding;
			else
			{
				device.Status = DeviceStatus.Normal;
				device.SerialNumber = reply.GetString();
			}
			// Moves to the next device only after a reply from the right type or a not-responding
			// result.
			requestSerialNumbersNext();
		}

		public static void RequestChannels()
		{
			if (IsChannelsPending)
				throw new InvalidOperationException("Channel request pending");
			// The flag is set before the request is sent so the reply handler accepts the answer.
			IsChannelsPending = true;
			dev.RequestChannel();
		}

		public static void RequestDevices()
		{
			if (IsDevicesPending)
				throw new InvalidOperationException("Devices request pending");
			IsDevicesPending = true;
			dev.RequestConnectedDevices();
		}

		internal static void RequestSerialNumbers()
		{
			// Starts one past the last device because requestSerialNumbersNext decrements first.
			// For example, with 3 devices: 3 becomes 2; if device 2 is a printer it drops to 1 and
			// asks device 1, then returns. After device 0 is handled, the decrement gives -1, the
			// loop ends and IsSerialNumbersPending turns false. An empty list goes straight to -1.
			snRequested = wirelessDevices[activeNetwork].Count;
			requestSerialNumbersNext();
		}

		static void requestSerialNumbersNext()
		{
			while (--snRequested >= 0)
			{
				var deviceType = wirelessDevices[activeNetwork][snRequested].DeviceType;
				switch (deviceType)
				{
					// Printers and PCs are skipped without a serial number request.
					case DeviceTypeEnum.Printer:
					case DeviceTypeEnum.PC:
						break;

					default:
						Log.Debug("Requesting serial number for device {0}", deviceType);
						wirelessDevices[activeNetwork][snRequested].Status = DeviceStatus.Requested;
						dev.RequestSerialNumber((Byte)deviceType);
						return;
				}
			}
		}

		internal static void RequestBestChannels()
		{
			dev.WirelessPcRequestBestChannel();
		}

		internal static void SetChannel(List<Byte> channels)
		{
			dev.SetChannel(channels);
		}

		internal static void StartMasterLearn()
		{
			dev.StartMasterLearn();
		}

		internal static void StopMasterLearn()
		{
			dev.StopMasterLearn();
		}

		internal static IEnumerable<Device> UpdateDevices(IEnumerable<Device> devices)
		{
			// Reuses the argument when it is already a Devices object, otherwise wraps it, then
			// merges in the measuring devices cached for each of the three networks.
			var myDevices = devices as Devices.Devices ?? new Devices.Devices(devices);
			for (Byte networkId = 0; networkId < CntNetworks; networkId++)
				myDevices.Update(from d in wirelessDevices[networkId] where d.IsMeasureDevice select d, networkId);
			return myDevices;
		}

		public static DeviceErrorStatus AcceptMeasurement(Device deviceWeight, Device deviceHeight)
		{
			// Null or COM devices become a NoDevice placeholder on NoNetwork, so only wireless
			// devices choose the network and the reading types.
			deviceWeight = deviceWeight == null || deviceWeight.IsComDevice
				? new Device(DeviceTypeEnum.NoDevice, NoNetwork)
				: deviceWeight;
			deviceHeight = deviceHeight == null || deviceHeight.IsComDevice
				? new Device(DeviceTypeEnum.NoDevice, NoNetwork)
				: deviceHeight;
			var deviceErrorStatus = new DeviceErrorStatus();
			try
			{
				// The weight device's network wins and the height device's is the fallback. If
				// both are placeholders the result is NoNetwork, which makes no hardware call. The
				// InvalidOperationException for a pending request is not caught here.
				ActiveNetwork = deviceWeight.NetworkId != NoNetwork ? deviceWeight.NetworkId : deviceHeight.NetworkId;
			}
			catch (QuaratroException ex)
			{
				var message = ex.Message;
				// A missing module sets a popup message and adds a retry hint to the message shown
				// for each device.
				if (message == Resources.Wireless_WL_module_not_found)
				{
					deviceErrorStatus.PopupError = message;
					message += "\n" + Resources.Wireless_Click_here_for_retry;
				}
				if (deviceWeight.DeviceType != DeviceTypeEnum.NoDevice)
					deviceErrorStatus.ScaleError = message;
				if (deviceHeight.DeviceType != DeviceTypeEnum.NoDevice)
					deviceErrorStatus.StadiometerError = message;
			}
			// The device types are recorded even when setting the network failed.
			deviceTypeWeight = deviceWeight.DeviceType;
			deviceTypeHeight = deviceHeight.DeviceType;
			return deviceErrorStatus;
		}
	}
}
