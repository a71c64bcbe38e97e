/*
 * Parses text entered in a NumericControl as a double and accepts it only if it lies within the
 * control's bounds; any value fails while Container is unset.
 */
using System;
using System.Windows.Controls;
using System.Globalization;
using GateWay.Control;

namespace Apps.XmlUI.ParamTabControl
{
    public class RangeRule : ValidationRule
    {
        public NumericControl Container { get ; set; }
        public RangeRule()
        {
        
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (Container != null)
            {
                double val = 0;
                try
                {
                    // An empty string skips parsing and is range-checked as 0; null or non-string
                    // input throws here and lands in the catch.
                    if (((string)value).Length > 0)           
                        val = Double.Parse((String)value);
                    
                    if (double.IsNaN(val) || Double.IsInfinity(val))
                    {
                        // Double.Parse can accept NaN and infinity text, so they are rejected
                        // through the same catch message.
                        throw new Exception("not a number");
                    }
                }
                catch (Exception e)
                {
                    return new ValidationResult(false, "Illegal characters or " + e.Message);
                }
                // With IsNeedCheckExtremumByXML set, MinValue/MaxValue narrow the range: Minimum
                // 0, Maximum 100, MaxValue 50 rejects 60.
                if ((val < Container.Minimum) || (val > Container.Maximum) || (Container.IsNeedCheckExtremumByXML && ((val < Container.MinValue) || (val > Container.MaxValue))))
                {
                    // Only Minimum and Maximum are quoted, even when MinValue or MaxValue caused
                    // the rejection.
                    return new ValidationResult(false, "Please enter an age in the range: " + Container.Minimum + " - " + Container.Maximum + ".");
                }
                else
                {
                    return new ValidationResult(true, null);
                }
            }
            else
            {
                return new ValidationResult(false, "Container is null");
            }
        }
    }
}
