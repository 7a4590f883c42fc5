/*
 * Describes a device by its type, its network id and whether it is on a COM port. Equality and
 * hashing use exactly those three, while ordering uses the type alone. Serial number, description
 * and status raise change notifications through PropertyBag's SetProperty. Replacing a known
 * serial number with a different one resets the status and drops any custom description. The
 * description falls back to a default built from the type name and the cell.
 */
using System;
using Quaratro.Flash.Helpers;
using System.ComponentModel;
using Quaratro.Framework.Core;
using System.Xml.Serialization;
using System.Globalization;
using System.Xml.Schema;
using Quaratro.Flash.Properties;

namespace Quaratro.Flash.Devices {
	public class Device : PropertyBag, IComparable, IComparable<Device> {
		string serialNumber;

		public Device() {
		}

		public Device(DeviceTypeEnum deviceType, byte networkId)
			: this(deviceType, networkId, false) {
		}

		public Device(DeviceTypeEnum deviceType, byte networkId, bool isComDevice) {
			DeviceType = deviceType;
			NetworkId = networkId;
			IsComDevice = isComDevice;
		}

		public DeviceTypeEnum DeviceType { get; set; }

		public string SerialNumber {
			get { return serialNumber; }
			set {
				SetProperty(delegate {
					// Only a change away from an existing serial triggers the reset; the first
					// assignment from null keeps status and description.
					if(serialNumber != null && value != serialNumber) {
						Status = DeviceStatus.Normal;
						description = null;
						OnPropertyChanged(new[] { "Description" });
					}///if
					serialNumber = value;
				}, new[] { "SerialNumber", "SerialNumberAndStatus" });
			}
		}

		string description;
		public string Description {
			get { return description ?? DescriptionDefault; }
			set {
				SetProperty(delegate {
					description = value;
				}, new[] { "Description" });
			}
		}

		//"Scale 1", "Scale 2", "Stadiometer 1", "COM Scale 1"
		//cell parameter only for definitions that CHANGE (eg. Scale 1 -> Scale 2)
		//if device is in com, "cell" parameter is ignored.
		internal string GetDescription(int cell) {
			return description ?? GetDescriptionDefault(cell);
		}

		/// <summary>
		/// The section format ";COM" prints nothing for 1 and "COM" for -1. So a Scale in cell 1
		/// yields "Scale 1", or "Scale COM1" when IsComDevice is set.
		/// </summary>
		internal string GetDescriptionDefault(int cell) {
			return string.Format(CultureInfo.InvariantCulture
				, "{0} {1:;COM}{2}", DeviceTypeName, IsComDevice ? -1 : 1, cell);
		}

		public string DescriptionDefault {
			get { return GetDescriptionDefault(this.Cell); }
		}

		public byte NetworkId { get; set; }

		public int Model { get; set; }

		/// <summary>
		/// The cell is just the network id widened to int.
		/// </summary>
		public int Cell { get { return (int)NetworkId; } }

		public bool IsScale {
			get {
				return 
					DeviceType == DeviceTypeEnum.Scale || 
					DeviceType == DeviceTypeEnum.BabyScale ||
					DeviceType == DeviceTypeEnum.MultiChannel
				;
			}
		}

		public bool IsStadiometer {
			get {
				return 
					DeviceType == DeviceTypeEnum.Stadiometer || 
					DeviceType == DeviceTypeEnum.MultiChannel
				;
			}
		}

		public bool IsMeasureDevice { get { return IsScale || IsStadiometer; } }

		public bool IsComDevice { get; set; }

		[XmlIgnore]
		DeviceStatus status;
		public DeviceStatus Status {
			get { return status; }
			set {
				SetProperty(delegate {
					status = value;
				}, new[] { "Status", "SerialNumberAndStatus" });
			}
		}

		/// <summary>
		/// Indexed directly by the numeric DeviceType value; the first two entries use the same
		/// scale name.
		/// </summary>
		static string[] deviceTypeNames = new[] {
			Resources.Device_DeviceTypeName_Scale
			,Resources.Device_DeviceTypeName_Scale
			,Resources.Device_DeviceTypeName_Stadiometer
			,Resources.Device_DeviceTypeName_Printer
			,Resources.Device_DeviceTypeName_PC
			,Resources.Device_DeviceTypeName_BCA_TFT
			,Resources.Device_DeviceTypeName_BCA_RED
			,Resources.Device_DeviceTypeName_Baby_scale
		};

		public string DeviceTypeName {
			get {
				// Values outside the table fall back to the enum name when it is defined;
				// otherwise an undefined value such as 200 gives "Device200".
				if(DeviceType < DeviceTypeEnum.Scale || DeviceType >= (DeviceTypeEnum)deviceTypeNames.Length) {
					return Enum.IsDefined(typeof(DeviceTypeEnum), DeviceType)
						? DeviceType.ToString() //eg. Scale
						: string.Format(CultureInfo.InvariantCulture, "Device{0}", DeviceType) //eg. Device0
					;
				}
				return deviceTypeNames[(int)DeviceType];
			}
		}

		public string SerialNumberAndStatus {
			get {
				// Requested prefixes "? ", NotResponding wraps the serial in parentheses or shows
				// a no-response text when there is none, and every other status shows the plain
				// serial.
				switch(Status) {
					default:
						return SerialNumber;
					case DeviceStatus.Requested:
						return "? " + SerialNumber;
					case DeviceStatus.NotResponding:
						if(!string.IsNullOrEmpty(SerialNumber))
							return "(" + SerialNumber + ")";
						else
							return Resources.Device_SerialNumberAndStatus_no_response;
					}
				}
		}
		#region inherited

		public override string ToString() {
			return Description;
		}

		public override int GetHashCode() {
			// Uses the same three fields as Equals, so equal devices always hash alike.
			return DeviceType.GetHashCode() ^ NetworkId.GetHashCode() ^ IsComDevice.GetHashCode();
		}

		public override bool Equals(object obj) {
			Device device = obj as Device;
			if(device == null)
				return false;
			if(DeviceType.Equals(device.DeviceType))
				if(NetworkId.Equals(device.NetworkId))
					return IsComDevice.Equals(device.IsComDevice);
			return false;
		}

		#region IComparable Members

		/// <summary>
		/// Compares by type only, so two devices of the same type with different ids compare as 0.
		/// Passing a non-Device, or null through the generic overload, throws ArgumentException.
		/// </summary>
		public int CompareTo(object obj) {
			Device device = obj as Device;
			if(device == null)
				throw new ArgumentException();
			return DeviceType.CompareTo(device.DeviceType);
		}

		#endregion

		#region IComparable<Device> Members

		public int CompareTo(Device other) {
			return this.CompareTo((object)other);
		}

		#endregion

		#endregion
	}

	// class Device ---


}
