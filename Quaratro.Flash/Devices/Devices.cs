/*
 * Keeps a list of devices, each identified by device type and network id, in step with the device
 * lists reported for each network. Update merges one network's list by adding, updating and
 * removing entries, then reorders the whole collection with Move. Change notifications go out on
 * the dispatcher thread of the first subscriber that is a DispatcherObject.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace Quaratro.Flash.Devices
{
	[Serializable]
	public class Devices : ObservableCollection<Device>
	{
		public Devices()
		{
		}

		public Devices(IEnumerable<Device> collection)
			: base(collection)
		{
		}

		/// <summary>
		/// Creates one Device per type byte, all with the same network id; a null sequence leaves
		/// the collection empty.
		/// </summary>
		public Devices(IEnumerable<Byte> deviceTypes, Byte networkId)
		{
			if (deviceTypes != null)
			{
				foreach (var deviceType in deviceTypes)
					Add(new Device((DeviceTypeEnum)deviceType, networkId));
			}
		}

		/// <summary>
		/// Updates the info of a device.
		/// </summary>
		/// <param name="newDevices">The new device data.</param>
		/// <param name="networkId">The NetworkId.</param>
		public void Update(IEnumerable<Device> newDevices, Byte networkId)
		{
			// Add/update devices
			if (newDevices != null)
			{
				foreach (var newDevice in newDevices)
				{
					// A match needs the same device type and the network id passed in, not the
					// network id carried by newDevice.
					var device = this.FirstOrDefault(dw => dw.DeviceType == newDevice.DeviceType && dw.NetworkId == networkId);

					if (device == null)
					{
						newDevice.Status = DeviceStatus.Normal;
						Add(newDevice);
					}
					else if (newDevice.SerialNumber != null)
					{
						device.SerialNumber = newDevice.SerialNumber;
					}
				}
			}

			// Remove devices
			for (var i = Count - 1; i >= 0; i--)
			{
				// Walking from the end keeps the indexes of unvisited entries valid after
				// RemoveAt. A null newDevices removes nothing.
				var dw = this[i];

				if (dw.NetworkId == networkId && newDevices != null)
				{
					var newDevice = newDevices.FirstOrDefault(d => d.DeviceType == dw.DeviceType && dw.NetworkId == networkId);

					if (newDevice == null)
						RemoveAt(i);
				}
			}

			Sort();
		}

		private void Sort()
		{
			// Orders with Device's default comparer, then moves each item to its sorted index in
			// turn; e.g. [C,A,B]: A moves from 1 to 0 giving [A,C,B], then B moves from 2 to 1
			// giving [A,B,C].
			var sorted = Items.OrderBy(device => device).ToList();

			foreach (var device in sorted)
			{
				var oldIndex = IndexOf(device);
				var newIndex = sorted.IndexOf(device);

				if (oldIndex != newIndex)
					Move(oldIndex, newIndex);
			}
		}

		private NotifyCollectionChangedEventHandler collectionChanged;

		public override event NotifyCollectionChangedEventHandler CollectionChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { collectionChanged += value; }

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { collectionChanged -= value; }
		}

		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			var copy = collectionChanged;

			if (copy != null)
			{
				// The first handler whose target is a DispatcherObject decides the thread; off
				// that thread the method re-runs there synchronously at DataBind priority and
				// returns.
				var dispatcher = (from nh in copy.GetInvocationList().Cast<NotifyCollectionChangedEventHandler>()
					let dpo = nh.Target as DispatcherObject
					where !(dpo == null)
					select dpo.Dispatcher).FirstOrDefault();

				if (dispatcher != null && !dispatcher.CheckAccess())
				{
					dispatcher.Invoke(DispatcherPriority.DataBind, (Action)(() => OnCollectionChanged(e)));
					return;
				}

				foreach (NotifyCollectionChangedEventHandler nh in copy.GetInvocationList())
					nh(this, e);
			}
		}
	}
}
