/*
 * Holds the persisted user settings: which patient fields are shown, units, window size, password,
 * startup flags, font size, and the known devices with the selected scale and stadiometer. The
 * device list is created lazily and read through wireless, COM, scale and stadiometer views, each
 * sorted by network ID and then device type. Replacing the wireless or COM part rebuilds the whole
 * list and maps the selected indices onto the new order. InputMinWidth is measured once, cached,
 * and measured again after the measurement font size changes.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Quaratro.EmrContract.Measurements;
using Quaratro.Flash.Devices;
using Quaratro.Flash.EmrInterface;
using Quaratro.Framework.Core;
using Quaratro.Wireless.PcDevice;
using System.Windows.Media;
using System.Globalization;

#endregion Using Directives

namespace Quaratro.Flash.Settings
{
	[Serializable]
	public class SettingsStore : PropertyBag
	{
		/// <summary>
		/// Position in the sorted Scales view, not a device ID; -1 means no scale is selected.
		/// </summary>
		Int32 selectedScale = -1;

		Int32 selectedStadiometer = -1;

		[DefaultValue(-1)]
		public Int32 SelectedScale
		{
			get
			{
				return selectedScale;
			}
			set
			{
				selectedScale = value;
			}
		}

		[DefaultValue(-1)]
		public Int32 SelectedStadiometer
		{
			get
			{
				return selectedStadiometer;
			}
			set
			{
				selectedStadiometer = value;
			}
		}

		/// <summary>
		/// The default of 18 is above the threshold of 15, so a new store reports
		/// UseSingleCharacterFraction as true.
		/// </summary>
		const Int32 measurementFontSizePxDefault = 18;
		const Int32 singleCharacterFractionFontSizeThreshold = 15;
		/// <summary>
		/// Sentinel telling InputMinWidth to measure again on its next read.
		/// </summary>
		const Int32 inputMinWidthRecalculate = -1;
		const Int32 inputMinWidthMinimum = 150;

		Int32 measurementFontSizePx;
		Int32 inputMinWidth = inputMinWidthRecalculate;

		/// <summary>
		/// Sets the same defaults the DefaultValue attributes declare; the window size has no such
		/// attribute.
		/// </summary>
		public SettingsStore()
		{
			MeasurementFontSizePx = measurementFontSizePxDefault;
			ShowId = true;
			ShowFirstName = true;
			ShowSurname = true;
			ShowDateOfBirth = true;
			ShowGender = true;
			WindowWidth = 512;
			WindowHeight = 491;
		}

		ModuleEngine moduleEngine;
		Devices.Devices devices;

		public ModuleEngine ModuleEngine
		{
			get
			{
				if (moduleEngine == null)
					moduleEngine = new ModuleEngine();
				return moduleEngine;
			}
			set
			{
				moduleEngine = value;
			}
		}

		public Devices.Devices Devices
		{
			get
			{
				// The cast picks a constructor overload, and the result is kept so later reads
				// return the same object.
				if (devices == null)
					devices = new Devices.Devices((IEnumerable<Byte>) null, 0);
				return devices;
			}
			set
			{
				devices = value;
			}
		}

		[DefaultValue(measurementFontSizePxDefault)]
		public Int32 MeasurementFontSizePx
		{
			get
			{
				return measurementFontSizePx;
			}
			set
			{
				// Clearing the cached width together with the size makes the next InputMinWidth
				// read measure at the new size; both property names are passed to SetProperty.
				SetProperty(() => { measurementFontSizePx = value; inputMinWidth = inputMinWidthRecalculate; }, "MeasurementFontSizePx", "InputMinWidth");
			}
		}

		public Int32 InputMinWidth
		{
			get
			{
				// Measures a sample reading in Arial at the current font size, adds 24 and keeps
				// at least 150, then caches the result. For example, a measured width of 100 gives
				// 124, which is raised to 150.
				if (inputMinWidth == inputMinWidthRecalculate)
				{
					var width = (Int32)new FormattedText(
						"220:00.0 lbs",
						CultureInfo.CurrentUICulture,
						System.Windows.FlowDirection.LeftToRight,
						new Typeface("Arial"),
						measurementFontSizePx, Brushes.Black).Width + 24;
					inputMinWidth = width < inputMinWidthMinimum ? inputMinWidthMinimum : width;
				}
				return inputMinWidth;
			}
		}

		public Boolean UseSingleCharacterFraction
		{
			get
			{
				return MeasurementFontSizePx > singleCharacterFractionFontSizeThreshold;
			}
		}

		[DefaultValue(true)]
		public Boolean ShowId { get; set; }
		[DefaultValue(true)]
		public Boolean ShowFirstName { get; set; }
		[DefaultValue(true)]
		public Boolean ShowSurname { get; set; }
		[DefaultValue(true)]
		public Boolean ShowDateOfBirth { get; set; }
		[DefaultValue(true)]
		public Boolean ShowGender { get; set; }
		public MassUnit UnitWeight { get; set; }
		public LengthUnit UnitHeight { get; set; }
		public String Password { get; set; }
		[DefaultValue(false)]
		public Boolean IsStartAutomatically { get; set; }
		[DefaultValue(false)]
		public Boolean IsShowInTaskbarWhenMinimized { get; set; }
		[DefaultValue(false)]
		public Boolean IsAutosend { get; set; }
		public Boolean DevicesExpanded { get; set; }
		public Double WindowWidth { get; set; }
		public Double WindowHeight { get; set; }

		[System.Xml.Serialization.XmlIgnore]
		public IEnumerable<Device> WirelessDevices
		{
			get
			{
				return
					Devices.Where(device => !device.IsComDevice)
						.OrderBy(device => device.NetworkId)
						.ThenBy(device => device.DeviceType);
			}
			set
			{
				// The current COM devices are kept and the given wireless devices are added to
				// them; Union drops duplicates by default equality.
				replaceDevices(ComDevices.Union(value));
			}
		}

		[System.Xml.Serialization.XmlIgnore]
		public IEnumerable<Device> ComDevices
		{
			get
			{
				return
					Devices.Where(device => device.IsComDevice)
						.OrderBy(device => device.NetworkId)
						.ThenBy(device => device.DeviceType);
			}
			set
			{
				replaceDevices(WirelessDevices.Union(value));
			}
		}

		void replaceDevices(IEnumerable<Device> devices)
		{
			// Selections are stored as positions, so the selected devices are looked up before the
			// list is rebuilt and found again by == afterwards. The indices are read from
			// SettingsEngine.Settings. A device that is gone, or no earlier selection
			// (ElementAtOrDefault returns null for -1), makes FindIndex return -1.
			var scale = Scales.ElementAtOrDefault(SettingsEngine.Settings.SelectedScale);
			var stadiometer = Stadiometers.ElementAtOrDefault(SettingsEngine.Settings.SelectedStadiometer);
			Devices = new Devices.Devices(devices);
			SelectedScale = Scales.ToList().FindIndex(d => d == scale);
			SelectedStadiometer = Stadiometers.ToList().FindIndex(d => d == stadiometer);
		}

		[System.Xml.Serialization.XmlIgnore]
		public IEnumerable<Device> Scales
		{
			get
			{
				return Devices.Where(device => device.IsScale).OrderBy(device => device.NetworkId).ThenBy(
					device => device.DeviceType);
			}
		}

		[System.Xml.Serialization.XmlIgnore]
		public IEnumerable<Device> Stadiometers
		{
			get
			{
				return
					Devices.Where(device => device.IsStadiometer).OrderBy(device => device.NetworkId).ThenBy(
						device => device.DeviceType);
			}
		}
	}
}
