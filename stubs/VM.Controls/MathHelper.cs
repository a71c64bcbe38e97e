using System.Globalization;

// Stand-in for the vision platform's text checks on a subscription value (VM.Controls.MathHelper):
// whether the text is a number, and whether it is a constant rather than the path of a module's
// output ("Module.Output").
namespace VM.Controls
{
    public static class MathHelper
    {
        public static bool IsNumber(string text)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
        }

        /// <summary>A text that names no output path (holds no '.'); the caller rules out TRIGGER_STRING itself.</summary>
        public static bool IsConst(string text)
        {
            return !string.IsNullOrEmpty(text) && !text.Contains('.');
        }
    }
}
