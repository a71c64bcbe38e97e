using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Frontend.Base.Utility
{
    /// <summary>One placeholder of a label's format: "%s", "%Wd" or "%W.Pf".</summary>
    public class Formatter
    {
        public string Format { get; set; }

        /// <summary>A number (or number text) formatted as Format says; anything else, and "%s", as it is.</summary>
        public object GetValue(object value)
        {
            double number;
            if (Format == "%s" || value == null || !double.TryParse(Convert.ToString(value), out number))
                return value;
            return DecimalFormatter.toString(number, Format);
        }
    }

    /// <summary>printf-like number formats of the labels.</summary>
    public static class DecimalFormatter
    {
        /// <summary>Widths and decimal places above this are cut to it (the label warns of it).</summary>
        private const int MaxDigits = 10;

        /// <summary>
        /// "%Wd": the value rounded to a whole number; "%W.Pf": with P decimal places; either is
        /// padded with spaces to at least W characters. Another format gives the value's own text.
        /// </summary>
        public static string toString(double value, string format)
        {
            int[] numbers = GeInt(format).Select(n => Math.Min(n, MaxDigits)).ToArray();
            string text;
            if (format.EndsWith("f") && numbers.Length == 2)
                text = value.ToString("F" + numbers[1]);
            else if (format.EndsWith("d") && numbers.Length == 1)
                text = Math.Round(value, MidpointRounding.AwayFromZero).ToString("F0");
            else
                return value.ToString();
            return text.PadLeft(numbers[0]);
        }

        /// <summary>The numbers in a format, in order: "%1.12f" gives 1 and 12.</summary>
        public static int[] GeInt(string format)
        {
            return Regex.Matches(format ?? string.Empty, @"\d+").Select(m => int.Parse(m.Value)).ToArray();
        }
    }
}
