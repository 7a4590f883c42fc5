/*
 * Code-behind for a XAML control whose constructor only loads its markup through
 * InitializeComponent.
 */
using System.Windows.Controls;

#pragma warning disable 1591
namespace Quaratro.Flash.Controls
{
    public partial class HeaderControl
    {
        public HeaderControl()
        {
            InitializeComponent();
        }
    }
}
#pragma warning restore 1591
