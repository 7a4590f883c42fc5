using System;
using System.Collections.Generic;
using System.Linq;
using Quaratro.Framework.Core;
using Quaratro.Flash.Devices;
using Quaratro.Flash.Properties;

namespace Quaratro.Flash.Devices
{
    /// <summary>
    /// Each device, Com or Wireless, can be associated with a name, shown to the user, and a stored identification.
    /// Such an editable device is used in the device editor
    /// </summary>
    internal class EditableDevice : PropertyBag
    {
        private readonly EditableDevices parent;
        private string description;
        public EditableDevice(Device device, EditableDevices parent)
        {
            Original = device;
            this.networkId = device.NetworkId;
            this.parent = parent;
        }

        /// <summary>
        /// The description, or name, that appears in the dropdowns.
        /// When this value is not set (empty / only whitespaces), the network
        /// identification is displayed instead
        /// </summary>
        public string Description
        {
            get { return description ?? Original.GetDescription(NetworkId); }
            set
            {
                SetProperty(() =>
                {
                    // Blank or whitespace input is stored as the default description instead of
                    // null, so Apply still writes it back to the device.
                    description = string.IsNullOrEmpty(value) || value.Trim().Length == 0
                       ? Original.GetDescriptionDefault(NetworkId)
                       : value;

                    parent.IsDirty = true;
                }, "Description");
            }
        }

        /// <summary>
        /// Copied from the device at construction and written back only by Apply, so edits can be
        /// dropped without touching Original.
        /// </summary>
        private byte networkId;
        /// <summary>
        /// The wireless cell identification of the user, or the COM port identification when the
        /// device is a COM device
        /// </summary>
        public byte NetworkId
        {
            get { return networkId; }
            set
            {
                SetProperty(() =>
                {
                    var oldValue = networkId;
                    networkId = value;
                    // Marked dirty before validation, so a rejected duplicate port still counts as
                    // an edit.
                    parent.IsDirty = true;
                    // The duplicate-port rule applies only to COM devices; wireless devices may
                    // share a cell id on purpose.
                    if (Original.IsComDevice)
                    {
                        // check whether this port is already used by another COM device
                        if (parent.Any(dev => dev.Original.IsComDevice && dev.NetworkId == value && dev != this))
                            throw new QuaratroException(string.Format(Resources.EditableDevice_NetworkId_The_port_COM_0__is_already_in_use_, value));
                        // update Description when this one depends on networkId. Since it's a COM device, we also have to change
                        // the other device's network ids accordingly
                        foreach (var device in parent.Where(dev => dev.NetworkId == oldValue && dev != this))
                            device.NetworkId = oldValue;
                    }
                                
                }, "NetworkId", "Description");
            }
        }

        /// <summary>
        /// The model of the device, should only be changed by the device environment, so it's read-only from
        /// XAML
        /// </summary>
        public int Model
        {
            get { return Original.Model; }
            set
            {
                SetProperty(() =>
                {
                    Original.Model = value;
                    switch (value)
                    {
                        // Model numbers 2 and 764 are marked as multi-channel devices; any other
                        // model is treated as a scale.
                        case 2:
                        case 764:
                            Original.DeviceType = DeviceTypeEnum.MultiChannel;
                            break;
                        default:
                            Original.DeviceType = DeviceTypeEnum.Scale;
                            break;
                    }
                }, "Model");
            }
        }

        /// <summary>
        /// Writes all changed values back to the <see cref="Original"/>
        /// </summary>
        public void Apply()
        {
            // Description is written back only when edited, then reset so the getter reads from
            // Original again.
            if (description != null)
            {
                Original.Description = description;
                description = null;
            }
            Original.NetworkId = networkId;
        }

        /// <summary>
        /// The original device instance, holding the value on load/save
        /// </summary>
        public Device Original { get; private set; }

        /// <summary>
        /// All error, without the field names
        /// </summary>
        public IEnumerable<string> GetErrorTexts()
        {
            return Errors.Select(kvp => kvp.Value);   
        }
    }
}
