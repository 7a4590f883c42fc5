/*
 * Shows a list-view cell as read-only text, and swaps it for a combo box while the row is being
 * edited. Text is recomputed from Value and List whenever either one changes. OnApplyTemplate
 * walks up the visual tree to find the enclosing ListViewItem and ListView. It then hooks two
 * change handlers: one switches which template part is visible from the row's keyboard focus and
 * the list view's Tag, and the other recalculates column widths when the combo box selection
 * changes. If no ListViewItem encloses the control, nothing is hooked.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Quaratro.Flash.Helpers;
using System.ComponentModel;
using System.Windows.Data;
using System.Collections.Generic;

namespace Quaratro.Flash.Controls {
	[TemplatePart(Name = "PART_TextBlock", Type = typeof(TextBlock))]
	[TemplatePart(Name = "PART_ComboBox", Type = typeof(TextBox))]
	public class GridItemComboBox : System.Windows.Controls.Control {

		#region Value

		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register("Value", typeof(object), typeof(GridItemComboBox)
			, new FrameworkPropertyMetadata(onValueChanged));

		public object Value {
			get { return GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		/// <summary>
		/// Text has no setter, so re-coercing it here is the only way it follows a new Value.
		/// </summary>
		static void onValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			d.CoerceValue(TextProperty);
		}

		#endregion

		#region Text

		public static readonly DependencyProperty TextProperty =
			DependencyProperty.Register("Text", typeof(string), typeof(GridItemComboBox)
			, new FrameworkPropertyMetadata(null, coerceText));

		/// <summary>
		/// Ignores the incoming value and rebuilds Text from Value and List; a null value, a value
		/// missing from List, or any value while List is null, shows as "? " plus the value.
		/// </summary>
		static object coerceText(DependencyObject d, object basevalue) {
			GridItemComboBox control = (GridItemComboBox)d;
			object value = control.Value;
			// For example, with List {1:"A"}, a Value of 1 gives "A" and a Value of 2 gives "? 2".
			if(control.List != null && value != null && control.List.ContainsKey(value))
				return control.List[value];
			else
				return "? " + value;
		}

		public string Text {
			get { return GetValue(TextProperty) as string; }
		}

		#endregion

		#region List

		public static readonly DependencyProperty ListProperty =
			DependencyProperty.Register("List",typeof(Dictionary<object,string>),typeof(GridItemComboBox)
			, new FrameworkPropertyMetadata(onListChanged));

		public Dictionary<object,string> List {
			get { return GetValue(ListProperty) as Dictionary<object,string>; }
			set { SetValue(ListProperty, value); }
		}

		/// <summary>
		/// A new List can turn an unknown value into a known label, so Text is coerced again.
		/// </summary>
		static void onListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			d.CoerceValue(TextProperty);
		}

		#endregion

		static GridItemComboBox() {
			DefaultStyleKeyProperty.OverrideMetadata(
				typeof(GridItemComboBox)
				, new FrameworkPropertyMetadata(typeof(GridItemComboBox))
			);
		}

		/// <summary>
		/// Set once in OnApplyTemplate and read later by the focus and selection closures.
		/// </summary>
		ListViewItem listViewItem;
		ListView listView;
		public override void OnApplyTemplate() {
			base.OnApplyTemplate();
			TextBlock textBlock = GetTemplateChild("PART_TextBlock") as TextBlock;
			ComboBox comboBox = GetTemplateChild("PART_ComboBox") as ComboBox;

			listViewItem = getDependencyObjectFromVisualTree(this, typeof(ListViewItem)) as ListViewItem;
			if(listViewItem != null) {

				listView = getDependencyObjectFromVisualTree(this, typeof(ListView)) as ListView;

				DependencyPropertyDescriptor keyboardFocusDescriptor = DependencyPropertyDescriptor.FromProperty(UIElement.IsKeyboardFocusWithinProperty, typeof(ListViewItem));
				if(keyboardFocusDescriptor != null) {
					// Runs whenever keyboard focus enters or leaves the row.
					keyboardFocusDescriptor.AddValueChanged(listViewItem, delegate {
						bool isInEditMode = listView.Tag != null && (ListViewTags)listView.Tag == ListViewTags.InEditMode;
						bool isInFocus = listViewItem.IsKeyboardFocusWithin;
						// Edit mode ends once focus leaves the whole list view, and Tag is cleared
						// so that refocusing a row later does not reopen the combo box.
						if(isInEditMode && !listView.IsKeyboardFocusWithin) {
							listView.Tag = null;
							isInEditMode = false;
						}
						bool isActive = isInEditMode && isInFocus;
						if(textBlock != null) {
							textBlock.Visibility = isActive ? Visibility.Hidden : Visibility.Visible;
						}
						if(comboBox != null) {
							comboBox.Visibility = isActive ? Visibility.Visible : Visibility.Hidden;
							if(isActive) {
								// Makes the list selection follow the edited row, then re-reads
								// the bound SelectedValue so the combo box shows the current
								// source value before it takes focus.
								listView.SelectedIndex = listView.ItemContainerGenerator.IndexFromContainer(listViewItem);
								BindingOperations.GetBindingExpression(comboBox, ComboBox.SelectedValueProperty).UpdateTarget();
								comboBox.Foreground = listViewItem.Foreground;
								comboBox.Focus();
							}///if_isActive
						}///if_comboBox_!=_null
					});
				}///if_IsKeyboardFocusWithin

				//This will cover all cases where combobox's selection changed, not only when LostFocus
				DependencyPropertyDescriptor selectedValueDescriptor = DependencyPropertyDescriptor.FromProperty(ComboBox.SelectedValueProperty, typeof(ComboBox));
				if(selectedValueDescriptor != null && comboBox != null) {
					selectedValueDescriptor.AddValueChanged(comboBox, delegate {
						// Fires on every SelectedValue change, not only on focus loss, so columns
						// resize as soon as the label width changes.
						Utilities.RecalculateColumnWidths(listView);
					});
				}///if_selectedValueDescriptor_!=_null
			}///if_parentListViewItem_!=_null
		}

		/// <summary>
		/// Returns startObject itself when it already matches, and null when the walk reaches the
		/// root without a match.
		/// </summary>
		static DependencyObject getDependencyObjectFromVisualTree(DependencyObject startObject, Type type) {
			DependencyObject current = startObject;
			while(current != null) {
				if(type.IsInstanceOfType(current))
					break;
				current = VisualTreeHelper.GetParent(current);
			}
			return current;
		}
	}
}
