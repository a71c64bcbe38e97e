using System.Windows.Controls;

namespace GateWay.Control
{
    /// <summary>
    /// The number box of the range sliders: its Text is bound to the slider value, and
    /// ForceUpdateSource writes the typed text back before the box loses focus.
    /// </summary>
    public class NumericControl : TextBox
    {
        public void ForceUpdateSource()
        {
            GetBindingExpression(TextProperty)?.UpdateSource();
        }
    }
}
