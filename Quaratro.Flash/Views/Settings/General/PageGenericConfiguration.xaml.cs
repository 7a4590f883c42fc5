/*
 * Builds a settings form at runtime from the properties in persistor.Data.GuiProperties, one grid
 * row per property. Each property gets an input control chosen first by its Gui attributes and
 * then by its type. Most controls get a caption label in column 0 and sit in column 1. Every
 * control is bound by path to "Configuration.<property name>" on the page's data context.
 * viewModel.Load runs only after every control and binding exists.
 */
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Quaratro.Flash.Controls;
using Quaratro.Flash.EmrInterface;
using Quaratro.Flash.Properties;
using Quaratro.Framework.Core;
using Quaratro.Framework.Core.GuiAttributes;

namespace Quaratro.Flash.Views.Settings.General
{
    /// <summary>
    /// Interaction logic for PageGenericConfiguration.xaml
    /// </summary>
    internal partial class PageGenericConfiguration
    {
        internal PageGenericConfiguration(IPersistor persistor, string name, ModuleDescriptor moduleDescriptor)
        {
            InitializeComponent();
            header.Content = string.Format(CultureInfo.InvariantCulture, Properties.Resources.PageGenericConfiguration_PageGenericConfiguration_Configure__0__module, name);
            
            // Grows by one for every property, so it always matches that property's index in
            // GuiProperties and its grid row.
            int row = 0;
            // Set while a property's radio button is being placed, then cleared again at the end
            // of that same iteration.
            bool isLoneRadioButton = false;
            foreach (PropertyInfo property in persistor.Data.GuiProperties)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                object[] customAttributes = property.GetCustomAttributes(typeof(GuiAttribute), false);
                UIElement element;
                DependencyProperty dependencyProperty;

                // A combo box attribute is checked before the type, so even a bool property
                // carrying it gets a combo box.
                var comboBoxAttribute = customAttributes.FirstOrDefault(a => a is GuiComboBoxAttribute) as GuiComboBoxAttribute;
                if (comboBoxAttribute != null)
                {
                    var combo = new ComboBox();
                    // The items come from a different Configuration property named by the
                    // attribute; the property itself is bound to SelectedValue further down.
                    BindingOperations.SetBinding(combo, ItemsControl.ItemsSourceProperty, new Binding(string.Format(CultureInfo.InvariantCulture, "Configuration.{0}", comboBoxAttribute.PropertyName)));
                    combo.SelectedValuePath = comboBoxAttribute.ValuePropertyName;
                    element = combo;
                    dependencyProperty = Selector.SelectedValueProperty;
                }
                else if (property.PropertyType == typeof(bool))
                {
                    // The radio button shows its own caption, so it is flagged to skip the
                    // separate label and span both columns.
                    if (customAttributes.Any(a => a is GuiRadioButtonAttribute))
                    {
                        var radioButton = new RadioButton
                        {
                            Content = persistor.Data.GetCaption(property.Name)
                        };
                        element = radioButton;
                        isLoneRadioButton = true;
                    }
                    else
                    {
                        element = new CheckBox();
                    }
                    ((FrameworkElement)element).VerticalAlignment = VerticalAlignment.Center;
                    dependencyProperty = ToggleButton.IsCheckedProperty;
                }
                else
                {
                    // Password wins over folder, and folder wins over file path, when a property
                    // carries several of these attributes.
                    if (customAttributes.Any(a => a is GuiPasswordAttribute))
                    {
                        element = new PasswordTextBox();
                        dependencyProperty = PasswordTextBox.TextProperty;
                    }
                    else
                    {
                        if (customAttributes.Any(a => a is GuiFolderAttribute))
                        {
                            element = new FolderTextBox();
                        }
                        else if (customAttributes.Any(a => a is GuiFilePathAttribute))
                        {
                            element = new FilePathTextBox();
                        }
                        else
                        {
                            element = new TextBox();
                        }
                        dependencyProperty = TextBox.TextProperty;
                    }
                }

                // Per the GetCaption result, a caption "Port" produces the label "Port:".
                if (!isLoneRadioButton)
                {
                    var label = new Label
                    {
                        HorizontalAlignment = HorizontalAlignment.Right,
                        Content = persistor.Data.GetCaption(property.Name) + ":"
                    };
                    Grid.SetRow(label, row);
                    grid.Children.Add(label);
                }

                var guiEnableAttribute = customAttributes.FirstOrDefault(a => a is GuiEnableAttribute) as GuiEnableAttribute;
                if (guiEnableAttribute != null)
                {
                    // IsEnabled follows another Configuration property, so the control can switch
                    // on and off with a related setting.
                    BindingOperations.SetBinding(element, IsEnabledProperty, new Binding(string.Format(CultureInfo.InvariantCulture, "Configuration.{0}", guiEnableAttribute.PropertyName)));
                }

                Grid.SetRow(element, row);
                if (isLoneRadioButton)
                {
                    // Without a column set the element starts in column 0, so spanning 2 covers
                    // both the label and the input column.
                    Grid.SetColumnSpan(element, 2);
                    isLoneRadioButton = false;
                }
                else
                {
                    Grid.SetColumn(element, 1);
                }

                // ValidatesOnExceptions makes an exception thrown while the value is written back
                // appear as a validation error on the control instead of propagating.
                Binding binding = new Binding(string.Format(CultureInfo.InvariantCulture, "Configuration.{0}", property.Name))
                {
                    ValidatesOnExceptions = true
                };
                BindingOperations.SetBinding(element, dependencyProperty, binding);

                grid.Children.Add(element);
                ++row;
            }

            viewModel.Load(persistor, moduleDescriptor);
        }
    }
}
