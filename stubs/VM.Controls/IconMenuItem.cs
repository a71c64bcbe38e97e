// Stand-in for the vision platform's VM.Controls.IconMenuItem (a menu item that draws an icon):
// WPF's MenuItem, whose Icon shows the same.
using System.Windows.Controls;

namespace VM.Controls
{
    public class IconMenuItem : MenuItem
    {
    }
}
