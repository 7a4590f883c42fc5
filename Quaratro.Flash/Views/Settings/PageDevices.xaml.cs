/*
 * Settings page for serial and wireless devices. Loading resets the cursor and loads settings.
 * Navigating to the wireless page happens only when the view model allows leaving. The edit
 * buttons and double-clicks put a list into edit mode by setting its Tag and focusing the selected
 * row, which the row's cells react to. A new serial device takes the next free port as its network
 * id and is marked as a COM device.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Quaratro.Flash.Controls;
using Quaratro.Flash.Devices;
using Quaratro.Flash.ViewModels.Settings;

namespace Quaratro.Flash.Views.Settings {
	/// <summary>
	/// Interaction logic for PageDevices.xaml
	/// </summary>
	public partial class PageDevices : Page {

		public PageDevices() {
			InitializeComponent();
		}

		#region events

		private void Page_Loaded(object sender, RoutedEventArgs e) {
			// Clears any wait cursor left over from navigating to the wireless page.
			this.Cursor = null;
			viewModel.LoadSettings();
		}

		private void btnWirelessConfigure_Click(object sender, RoutedEventArgs e) {
			if(viewModel.CanLeave()) {
				this.Cursor = Cursors.Wait;
				Main.MainFrame.NavigationService.Navigate(new Uri("Views/Settings/Devices/PageWirelessConfigure.xaml", UriKind.Relative));
			}
		}

		private void btnSerialEdit_Click(object sender, RoutedEventArgs e) {
			if(lvwSerial.Items.Count > 0) {
				// Tag must be set before focusing, because the cells read it at the moment focus
				// arrives.
				lvwSerial.Tag = ListViewTags.InEditMode;
				if(lvwSerial.SelectedItem == null)
					lvwSerial.SelectedIndex = 0;
				// ContainerFromIndex gives null when the row has no generated container; then
				// nothing is focused, but Tag stays set.
				ListViewItem lvwItem = lvwSerial.ItemContainerGenerator.ContainerFromIndex(lvwSerial.SelectedIndex) as ListViewItem;
				if(lvwItem != null) {
					lvwItem.Focus();
				}
			}///if
		}

		private void btnWirelessEdit_Click(object sender, RoutedEventArgs e) {
			if(lvwWireless.Items.Count > 0) {
				lvwWireless.Tag = ListViewTags.InEditMode;
				if(lvwWireless.SelectedItem == null)
					lvwWireless.SelectedIndex = 0;
				ListViewItem lvwItem = lvwWireless.ItemContainerGenerator.ContainerFromIndex(lvwWireless.SelectedIndex) as ListViewItem;
				if(lvwItem != null) {
					lvwItem.Focus();
				}
			}///if
		}

		private void btnSerialAdd_Click(object sender, RoutedEventArgs e) {
			byte port = viewModel.GetAvailablePort();
			viewModel.SerialDevices.Add(new Device(DeviceTypeEnum.Scale, port, true));
		}

		private void lvwSerial_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
			lvwSerial.Focus();
			// The edit handler ignores its arguments, so null event args are passed.
			btnSerialEdit_Click(sender, null);
		}

		private void lvwWireless_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
			lvwWireless.Focus();
			btnWirelessEdit_Click(sender, null);
		}

		private void btnSerialRemove_Click(object sender, RoutedEventArgs e) {
			// Rows are EditableDevice objects; anything else, including no selection, shows the
			// warning and removes nothing.
			EditableDevice dev = lvwSerial.SelectedItem as EditableDevice;
			if(dev == null) {
				MessageBox.Show(Properties.Resources.PageDevices_btnSerialRemove_Click_Please_select_the_serial_scale_first, MessageBoxKind.Warning);
				return;
			}
			viewModel.SerialDevices.Remove(dev);
		}

		private void updateTarget(object sender, DataTransferEventArgs e) {
			// Pushes the source value back into the EditBox after each transfer.
			BindingExpression expression = BindingOperations.GetBindingExpression(e.TargetObject, EditBox.ValueProperty);
			expression.UpdateTarget();
		}

		#endregion events

	}/// class PageDevices
}
