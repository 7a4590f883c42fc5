// Stand-in for the maker's framework (Quaratro.Framework), written from the calls that the Flash
// program makes: marks that tell the generic configuration page how to show a property.
using System;

namespace Quaratro.Framework.Core.GuiAttributes
{
    /// <summary>
    /// Shows the property on the generic configuration page: a check box for a bool, else a text
    /// box. The derived attributes choose another control.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class GuiAttribute : Attribute
    {
    }

    /// <summary>
    /// A combo box whose items are the list in another property of the same object.
    /// </summary>
    public sealed class GuiComboBoxAttribute : GuiAttribute
    {
        public GuiComboBoxAttribute(string propertyName, string valuePropertyName)
        {
            PropertyName = propertyName;
            ValuePropertyName = valuePropertyName;
        }

        public string PropertyName { get; private set; }

        public string ValuePropertyName { get; private set; }
    }

    public sealed class GuiRadioButtonAttribute : GuiAttribute
    {
    }

    public sealed class GuiPasswordAttribute : GuiAttribute
    {
    }

    /// <summary>
    /// A text box with a button that chooses a folder.
    /// </summary>
    public sealed class GuiFolderAttribute : GuiAttribute
    {
    }

    /// <summary>
    /// A text box with a button that chooses a file.
    /// </summary>
    public sealed class GuiFilePathAttribute : GuiAttribute
    {
    }

    /// <summary>
    /// The control is enabled while the bool property of the given name is true.
    /// </summary>
    public sealed class GuiEnableAttribute : GuiAttribute
    {
        public GuiEnableAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; private set; }
    }
}
