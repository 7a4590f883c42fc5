using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using Quaratro.Flash.Devices;
using Quaratro.Flash.Properties;
using Quaratro.Flash.Settings;
using Quaratro.Framework.Core;

namespace Quaratro.Flash.ViewModels.Settings
{
	/// <summary>
	/// MVVM viewmodel : Device settings
	/// </summary>
	/// <remarks>
	/// Attached to <see cref="Views.Settings.DevicesView"/>
	/// </remarks>
	class DevicesViewModel : ViewModel<DevicesViewModel.DevicesCommandProperties>
	{
		/// <summary>
		/// Class to support combining of editing commands and their value-accessible properties in the <see cref="ViewModel{CommandPropertiesSubclass}.Commands"/>
		/// </summary>
		public class DevicesCommandProperties : SettingsBaseCommandProperties<DevicesViewModel>
		{
			/// <summary>
			/// Constructor
			/// </summary>
			public DevicesCommandProperties(DevicesViewModel vm) :
				base(vm)
			{
			}

			/// <summary>
			/// Called when the user requests to save the changed settings
			/// </summary>
			protected override void ApplyExecute()
			{
				// Validation runs before anything is applied, so a failing check leaves the stored
				// settings unchanged.
				checkErrors();

				ViewModel.SerialDevices.Apply(SettingsEngine.Settings.Devices);
				ViewModel.WirelessDevices.Apply(SettingsEngine.Settings.Devices);

				// With exactly one scale or stadiometer configured it becomes the selection
				// automatically.
				if (SettingsEngine.Settings.Scales.Count() == 1)
				{
					SettingsEngine.Settings.SelectedScale = 0;
				}

				if (SettingsEngine.Settings.Stadiometers.Count() == 1)
				{
					SettingsEngine.Settings.SelectedStadiometer = 0;
				}

				SettingsEngine.Write();
			}

			private void checkErrors()
			{
				var errorCollection = new List<string>();
				// Only serial devices are checked; wireless devices are applied without these
				// error texts.
				foreach (EditableDevice device in ViewModel.SerialDevices)
				{
					errorCollection.AddRange(device.GetErrorTexts());
				}
				if (errorCollection.Count > 0)
				{
					// Error texts are joined with a blank line between them.
					throw new QuaratroException(errorCollection.Aggregate((string) null, (result, errorText) => (result == null ? "" : result + "\n\n") + errorText));
				}
			}
		}

		// SerialDevices
		private EditableDevices serialDevices;

		/// <summary>
		/// A collection of all found serial portNumbers, stored as byte, displayed as String in the names COM1 ... COM9
		/// </summary>
		private readonly Dictionary<object, string> serialPorts;

		/// <summary>
		/// Serial Ports
		/// </summary>
		public Dictionary<object, string> SerialPorts
		{
			get { return serialPorts; }
		}

		/// <summary>
		/// Serial Devices
		/// </summary>
		public EditableDevices SerialDevices
		{
			get { return serialDevices; }
			private set { SetProperty(() => serialDevices = value); }
		}

		/// <summary>
		/// Models
		/// </summary>
		public Dictionary<object, string> SerialModels { get; private set; }

		// WirelessDevices
		private EditableDevices wirelessDevices;

		/// <summary>
		/// Wireless devices
		/// </summary>
		public EditableDevices WirelessDevices
		{
			get { return wirelessDevices; }
			private set { SetProperty(() => wirelessDevices = value); }
		}

		// Cosntructor
		public DevicesViewModel()
		{
			serialPorts = new Dictionary<object, string>();

			foreach (string portName in SerialPort.GetPortNames())
			{
				byte portNumber;

				// Only names of the form COM plus a number up to 255 are kept; the key is boxed as
				// a byte, which matters for the Equals comparison in GetAvailablePort.
				if (portName.StartsWith("COM") && byte.TryParse(portName.Substring(3), out portNumber))
				{
					serialPorts.Add(portNumber, portName);
				}
			}

			// Keys mix model numbers with small codes; they are boxed ints, unlike the byte port
			// keys.
			SerialModels = new Dictionary<object, string>
			               	{
			               		{757, "quaratro 757"},
			               		{764, "quaratro 764"},
			               		{1, "Weight only"},
			               		{2, "Weight and height"}
			               	};
		}

		#region ViewModel<DevicesCommandProperties>

		public override string GetCaption(string propertyName)
		{
			return Resources.ResourceManager.GetString("DevicesViewModel_Caption_" + propertyName) ?? base.GetCaption(propertyName);
		}

		/// <summary>
		/// Load editablers
		/// </summary>
		public void LoadSettings()
		{
			SerialDevices = new EditableDevices(SettingsEngine.Settings.ComDevices);
			WirelessDevices = new EditableDevices(SettingsEngine.Settings.WirelessDevices);
		}

		#endregion

		/// <summary>
		/// Finds the first COM port that is not already used
		/// </summary>
		/// <returns></returns>
		public byte GetAvailablePort()
		{
			// Returns the first port whose byte key equals no device NetworkId; Equals on a boxed
			// byte does not match other numeric types.
			foreach (var port in serialPorts.Where(port => !SerialDevices.Any(dev => dev.NetworkId.Equals(port.Key))))
			{
				return (byte) port.Key;
			}

			// The message receives one less than the number of ports found.
			throw new QuaratroException(string.Format(Resources.DevicesViewModel_GetAvailablePort_No__0_more__ports_available, serialPorts.Count - 1));
		}

		#region ViewModel<DevicesCommandProperties>

		/// <summary>
		/// Determine whether there are pending changes to be saved.
		/// </summary>
		protected override bool IsDirty
		{
			// Null collections count as dirty, so before LoadSettings runs there are always
			// pending changes.
			get { return WirelessDevices == null || WirelessDevices.IsDirty || SerialDevices == null || SerialDevices.IsDirty; }
		}

		protected override DevicesCommandProperties NewCommandProperties
		{
			get { return new DevicesCommandProperties(this); }
		}

		#endregion
	}
}
