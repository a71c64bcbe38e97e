/*
 * Text box where pressing Enter moves keyboard focus to the next control instead of editing text.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace GateWay.Xml.Controls
{
    public class DorderixTextBox : TextBox
    {
        public DorderixTextBox()
        {
            
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            if (e.Key == Key.Enter)
            {
                MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                // Marking the key handled keeps Enter from reaching the text box's own key
                // handling.
                e.Handled = true;
                return;
            }
        }
    }
}
