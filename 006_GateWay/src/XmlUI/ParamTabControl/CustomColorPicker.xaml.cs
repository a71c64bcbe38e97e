/*
 * Carries a dialog result and the selected color brush from a color picker dialog to its event
 * handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GateWay.XmlUI.ParamTabControl
{
    public class DialogEventArgs : EventArgs
    {
        public DialogResult DialogResult { get; set; }
        public SolidColorBrush SelectedColor { get; set; }

        public DialogEventArgs()
        {
        }
    }
}
