/*
 * Wraps each Device in an EditableDevice for editing, records which originals were removed, and on
 * Apply writes removals, edits and new devices back into a Devices collection before clearing
 * IsDirty.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Quaratro.Flash.Devices
{
    internal class EditableDevices : ObservableCollection<EditableDevice>
    {
        /// <summary>
        /// Originals of removed entries, kept so Apply can remove them from the target collection.
        /// </summary>
        List<Device> deletedDevices = new List<Device>();

        public EditableDevices(IEnumerable<Device> devices)
        {
            foreach (var device in devices)
            {
                base.Add(new EditableDevice(device, this));
            }
        }

        public bool IsDirty { get; internal set; }

        public void Apply(Devices devices)
        {
            foreach (var device in deletedDevices)
            {
                devices.Remove(device);
            }
            foreach (var device in Items)
            {
                device.Apply();
                // Devices added through Add have originals not yet in the target, so they are
                // appended; originals already present are skipped so no duplicates appear.
                if (!devices.Contains(device.Original))
                {
                    devices.Add(device.Original);
                }
            }
            IsDirty = false;
        }

        public void Add(Device device)
        {
            base.Add(new EditableDevice(device, this));
            IsDirty = true;
        }

        /// <summary>
        /// Remove and RemoveAt both route through RemoveItem, so the original is recorded before it
        /// leaves Items.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            deletedDevices.Add(Items[index].Original);
            base.RemoveItem(index);
            IsDirty = true;
        }
    }
}
