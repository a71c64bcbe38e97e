/*
 * Carries a text box's text, its focus state and selection start.
 */
using System;

namespace Apps.XmlParser.ParamTab
{
    public class TextBoxFocusEventArgs : EventArgs
    {
        public string Text { get; set; }
        public bool IsFocus { get; set; }
        public int SelectionStart { get; set; }
    }
}
