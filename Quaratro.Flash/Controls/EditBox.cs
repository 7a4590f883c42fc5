using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Quaratro.Flash.Helpers;
using ListViewTags = Quaratro.Flash.Controls.ListViewTags;

namespace Quaratro.Flash.Controls
{
	[TemplatePart(Name = "PART_TextBlock", Type = typeof(TextBlock))]
	[TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
	public class EditBox : Control
	{
		public static readonly DependencyProperty ValueProperty;
		private ListViewItem _parentListViewItem;
		private ListView _parentListView;

		static EditBox()
		{
			ValueProperty = DependencyProperty.Register("Value",
				typeof(object), typeof(EditBox), new FrameworkPropertyMetadata(null));

			DefaultStyleKeyProperty.OverrideMetadata(typeof(EditBox), new FrameworkPropertyMetadata(typeof(EditBox)));
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// Find a TextBlock and a TextBox in the ControlTemplate
			var textBlock = GetTemplateChild("PART_TextBlock") as TextBlock;
			var textBox = GetTemplateChild("PART_TextBox") as TextBox;

			// The search starts at this control itself. Outside a ListViewItem nothing is wired
			// up.
			_parentListViewItem = getDependencyObjectFromVisualTree(this, typeof(ListViewItem)) as ListViewItem;

			if (_parentListViewItem != null) {
					_parentListView = getDependencyObjectFromVisualTree(this, typeof(ListView)) as ListView;

					var dpdListViewItem = DependencyPropertyDescriptor.FromProperty(ListViewItem.IsKeyboardFocusWithinProperty, typeof(ListViewItem));
					if (dpdListViewItem != null) {
							// Runs whenever keyboard focus enters or leaves the item.
							dpdListViewItem.AddValueChanged(_parentListViewItem,
									delegate {
										// Switch between edit mode of the ListView
										bool inEditMode = _parentListView.Tag != null && (ListViewTags)_parentListView.Tag == ListViewTags.InEditMode;
										// Switch edit mode of the ListViewItem
										bool itemInEditMode = _parentListViewItem.IsKeyboardFocusWithin;
										// Make sure that the edit feature is done properly (if the mouse is outside the ListView area)
										if (inEditMode && !_parentListView.IsKeyboardFocusWithin) {
											// Clear edit mode loosly fixing the scenario where the user clicks the list item before clicking outside the list
											// It leaves the back button switching incorrect on the edit mode
											_parentListView.Tag = null;
											// Focus has left the list, so its edit mode is
											// cleared.
											inEditMode = false;
										}
										// Support clickout
										bool doToggle = inEditMode && itemInEditMode;
										// Toggle the texts/box visibility
										textBlock.Visibility = doToggle ? Visibility.Hidden : Visibility.Visible;
										// The box shows only while the list is in edit mode and
										// focus is within this item.
										if (textBox != null) {
											textBox.Visibility = doToggle ? Visibility.Visible : Visibility.Hidden;
											if (doToggle) {
												// Selection follows the row being edited.
												_parentListView.SelectedIndex = _parentListView.ItemContainerGenerator.IndexFromContainer(_parentListViewItem);
												textBox.Focus();
											}
										}
									});
						}

					// Let the UI recalculate column widths when the textBox text changes
					var dpdTextBox = DependencyPropertyDescriptor.FromProperty(TextBox.TextProperty, typeof(TextBox));
					// Runs on every text change.
					if (dpdTextBox != null && textBox != null) {
							dpdTextBox.AddValueChanged(textBox,
									delegate {
										Quaratro.Flash.Helpers.Utilities.RecalculateColumnWidths(_parentListView);
									});
						}
				}
		}

		public object Value {
			get {
				return GetValue(ValueProperty);
			}
			set {
				SetValue(ValueProperty, value);
			}
		}

		/// <summary>
		/// Returns startObject when it already matches, and null when no ancestor matches.
		/// </summary>
		private static DependencyObject getDependencyObjectFromVisualTree(DependencyObject startObject, Type type) {
			// Climb through the Visual Tree to find the parent ListViewItem of a particular type
			DependencyObject parent = startObject;
			while (parent != null) {
					if (type.IsInstanceOfType(parent)) {
							break;
						}
					else {
							// Only visual parents are followed.
							parent = VisualTreeHelper.GetParent(parent);
						}
				}
			return parent;
		}
	}
}
