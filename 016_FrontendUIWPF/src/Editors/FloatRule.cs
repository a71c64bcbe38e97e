/*
 * Checks that the value's text parses as a float under the current culture; the cultureInfo
 * argument is not used, and failure returns a fixed message.
 */
using System.Globalization;
using System.Windows.Controls;

namespace FrontendUI.WPF.Editors
{
    public class FloatRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            float number;
            if (float.TryParse(value.ToString(), out number))
            {
                return new ValidationResult(true, "");
            }
            return new ValidationResult(false, "请输入单精度型数字");
        }
    }
}
