using System.ComponentModel;

namespace FrontendUI.WPF.Convert
{
    /// <summary>
    /// The property grid's text of a cross line's width: a number, read and shown as a double. The
    /// controls keep the width within their own limits when it is set.
    /// </summary>
    public class CrossWidthConverter : DoubleConverter
    {
    }
}
