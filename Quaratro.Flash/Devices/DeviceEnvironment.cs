using System;
using System.Collections.Generic;
using System.Threading;
using Quaratro.EmrContract.Measurements;
using Quaratro.Flash.Serial;
using Quaratro.Flash.Wireless;
using Quaratro.Framework.Logging;

namespace Quaratro.Flash.Devices
{
	/// <summary>
	/// Joins the COM devices with the wireless ones: opens the ports of the chosen scale and
	/// stadiometer, reads them and passes every reading on through QuantityReceived.
	/// </summary>
	public static class DeviceEnvironment
	{
		const int PollIntervalMs = 50;

		/// <summary>
		/// The scale's port, or the port of a multi-channel device chosen as scale and stadiometer.
		/// </summary>
		static readonly SerialReceiver scalePort = new SerialReceiver(false);
		/// <summary>
		/// The port of a single-channel COM stadiometer.
		/// </summary>
		static readonly SerialReceiver stadiometerPort = new SerialReceiver(true);
		static readonly object sync = new object();
		static readonly Timer pollTimer;

		public static event EventHandler<QuantityReceivedEventArgs> QuantityReceived;

		static DeviceEnvironment()
		{
			WirelessEnvironment.WirelessQuantityReceived += (sender, e) => onQuantityReceived(e.Quantity);
			// Mono never raises SerialPort.DataReceived, so the open ports are polled.
			pollTimer = new Timer(poll, null, PollIntervalMs, PollIntervalMs);
		}

		/// <summary>
		/// Listens to the chosen devices from now on. A null device is none; the errors say which
		/// device cannot be used.
		/// </summary>
		public static DeviceErrorStatus AcceptMeasurement(Device scale, Device stadiometer)
		{
			// One multi-channel COM device chosen as both gives weight and height on one port.
			bool isMultiChannel = scale != null && scale.IsComDevice && scale.DeviceType == DeviceTypeEnum.MultiChannel
				&& scale.Equals(stadiometer);
			var status = new DeviceErrorStatus();
			lock (sync)
			{
				scalePort.Close(scale, isMultiChannel);
				stadiometerPort.Close(stadiometer, isMultiChannel);
				try
				{
					scalePort.Open(scale, isMultiChannel);
				}
				catch (Exception ex)
				{
					Log.Error("Opening the scale's port: {0}", ex.Message);
					status.ScaleError = ex.Message;
					if (isMultiChannel)
						status.StadiometerError = ex.Message;
				}
				try
				{
					stadiometerPort.Open(stadiometer, isMultiChannel);
				}
				catch (Exception ex)
				{
					Log.Error("Opening the stadiometer's port: {0}", ex.Message);
					status.StadiometerError = ex.Message;
				}
			}
			status.Add(WirelessEnvironment.AcceptMeasurement(scale, stadiometer));
			return status;
		}

		static void poll(object state)
		{
			// A poll that is still reading makes the next one skip. The readings are passed on
			// after the ports are released, so a listener may wait for a thread that opens them.
			if (!Monitor.TryEnter(sync))
				return;
			var quantities = new List<IQuantity>();
			try
			{
				read(scalePort, quantities);
				read(stadiometerPort, quantities);
			}
			finally
			{
				Monitor.Exit(sync);
			}
			foreach (var quantity in quantities)
				onQuantityReceived(quantity);
		}

		static void read(SerialReceiver port, List<IQuantity> quantities)
		{
			try
			{
				IQuantity quantity;
				while (port.IsOpen && (quantity = port.ReadQuantity()) != null)
				{
					if (quantity is Mass ? port.IsWeightEnabled : port.IsHeightEnabled)
						quantities.Add(quantity);
				}
			}
			catch (Exception ex)
			{
				Log.Error("Reading serial port {0}: {1}", port.PortName, ex.Message);
			}
		}

		static void onQuantityReceived(IQuantity quantity)
		{
			var handler = QuantityReceived;
			if (handler != null)
				handler(null, new QuantityReceivedEventArgs { Quantity = quantity });
		}
	}
}
