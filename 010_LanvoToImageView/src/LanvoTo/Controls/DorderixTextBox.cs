/*
 * Text box in which Enter moves keyboard focus to the next control instead of being taken as
 * input.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace LanvoTo.Controls
{
    public class DorderixTextBox : TextBox
    {
        public DorderixTextBox()
            : base()
        {

        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            if (e.Key == Key.Return)
            {
                this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

                // Marking the event handled keeps Enter from reaching the text box's own key
                // handling.
                e.Handled = true;
            }
        }
    }
}
