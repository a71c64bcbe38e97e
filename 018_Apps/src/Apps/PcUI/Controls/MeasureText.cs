using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Apps.PcUI.Controls
{
    /// <summary>
    /// The size a text takes on screen in a font family and size, as a caller shortens a text to
    /// fit a menu.
    /// </summary>
    public class MeasureText
    {
        private readonly FormattedText formattedText;

        public MeasureText(string text, double fontSize, string fontFamily)
        {
            formattedText = new FormattedText(text ?? string.Empty, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(fontFamily), fontSize, Brushes.Black, 1.0);
        }

        public double Width
        {
            get { return formattedText.WidthIncludingTrailingWhitespace; }
        }

        public double Height
        {
            get { return formattedText.Height; }
        }
    }
}
