/*
 * Event payloads raised by WirelessEnvironment: one carries the active network's channel or device
 * list, the other a measured quantity, which is null after a device reset.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using Quaratro.EmrContract.Measurements;

#endregion Using Directives

namespace Quaratro.Flash.Wireless
{
	public class WirelessDataReceivedEventArgs : EventArgs
	{
		public WirelessDataType DataType { get; internal set; }

		public IList Data { get; internal set; }

		public Byte ActiveNetwork { get; internal set; }
	}

	public class QuantityReceivedEventArgs : EventArgs
	{
		public IQuantity Quantity { get; internal set; }
	}
}
