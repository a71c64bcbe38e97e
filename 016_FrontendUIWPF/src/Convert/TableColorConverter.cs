/*
 * Chooses a background color string for a table cell by testing the cell value against the color
 * conditions of the DataColumnItem passed as the converter parameter. Conditions are tried in list
 * order, and the first one that holds returns its ColorValue; if none holds, the grey default is
 * returned. The column's ValueType selects integer, float or string comparison, and any other
 * ValueType never matches.
 */
using System;
using System.Windows;
using

System.Windows.Data;

namespace FrontendUI.WPF.Convert
{
    /// <summary>
    /// 表格背景颜色转换器
    /// </summary>
    public sealed class TableColorConverter : IValueConverter
    {
        /// <summary>
        /// Fallback color string. It is returned for a null value or parameter, a parameter that is
        /// not a DataColumnItem, or when no condition matches.
        /// </summary>
        private readonly string dfColorValue = "#FFD9D9D9";

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string ColorValue = dfColorValue;
            if (value == null || parameter == null)
            {
                return ColorValue;
            }
            int inputValue_int;
            float inputValue_float;

            if (!(parameter is Controls.DataColumnItem item) || item.ColorConditionList == null)
            {
                return ColorValue;
            }
            foreach (Controls.ColorConditionInfo info in item.ColorConditionList)
            {
                // Null entries are skipped rather than ending the search.
                if (info == null)
                {
                    continue;
                }
                #region int
                if (item.ValueType == "int")
                {
                    // A condition is skipped when its compare value or the cell value does not
                    // parse as an int. For example, cell "3.5" in an int column matches nothing
                    // and gets the default.
                    if (string.IsNullOrWhiteSpace(info.CompareValue) || !int.TryParse(info.CompareValue, out int CmpValue_int) || !int.TryParse(value.ToString(), out inputValue_int))
                    {
                        continue;
                    }
                    // Each case either continues to the next condition or returns its color. For
                    // example, cell 12 tested against ">" 10 returns the condition's color, while
                    // "<" 10 continues. Unknown operators continue.
                    switch (info.CompareType)
                    {
                        case "==":
                            if (inputValue_int != CmpValue_int)
                            {
                                continue;
                            }
                            ColorValue = info.ColorValue;
                            return ColorValue;
                        case "<>":
                            if (inputValue_int == CmpValue_int)
                            {
                                continue;
                            }
                            ColorValue = info.ColorValue;
                            return ColorValue;
                        case ">":
                            if (inputValue_int <= CmpValue_int)
                            {
                                continue;
                            }
                            ColorValue = info.ColorValue;
                            return ColorValue;
                        case "<":
                            if (inputValue_int >= CmpValue_int)
                            {
                                continue;
                            }
                            ColorValue = info.ColorValue;
                            return ColorValue;
                        case ">=":
                            if (inputValue_int < CmpValue_int)
                            {
                                continue;
                            }
                            ColorValue = info.ColorValue;
                            return ColorValue;
                        case "<=":
                            if (inputValue_int > CmpValue_int)
                            {
                                continue;
                            }
                            ColorValue = info.ColorValue;
                            return ColorValue;
                        default:
                            continue;
                    }
                }
                #endregion
                #region float
                if (item.ValueType == "float")
                {
                    // float.TryParse uses the current culture and accepts forms such as "NaN".
                    if (string.IsNullOrWhiteSpace(info.CompareValue) || !float.TryParse(info.CompareValue, out float CmpValue_float) || !float.TryParse(value.ToString(), out inputValue_float))
                    {
                        continue;
                    }
                    switch (info.CompareType)
                    {
                        case "==":
                            if (inputValue_float != CmpValue_float)
                            {
                                continue;
                            }
                            ColorValue = info.ColorValue;
                            return ColorValue;
                        case "<>":
                            if (inputValue_float == CmpValue_float)
                            {
                                continue;
                            }
                            ColorValue = info.ColorValue;
                            return ColorValue;
                        case ">":
                            // Ordering tests are negated rather than inverted, so a NaN on either
                            // side never matches >, <, >= or <=. With NaN, == never matches and <>
                            // always does.
                            if (!(inputValue_float > CmpValue_float))
                            {
                                continue;
                            }
                            ColorValue = info.ColorValue;
                            return ColorValue;
                        case "<":
                            if (!(inputValue_float < CmpValue_float))
                            {
                                continue;
                            }
                            ColorValue = info.ColorValue;
                            return ColorValue;
                        case ">=":
                            if (!(inputValue_float >= CmpValue_float))
                            {
                                continue;
                            }
                            ColorValue = info.ColorValue;
                            return ColorValue;
                        case "<=":
                            if (!(inputValue_float <= CmpValue_float))
                            {
                                continue;
                            }
                            ColorValue = info.ColorValue;
                            return ColorValue;
                        default:
                            continue;
                    }
                }
                #endregion
                #region string
                // Strings support only == and <>, compared ordinally and case-sensitively. Other
                // operators fall through to the next condition.
                if (item.ValueType == "string")
                {
                    string cmpValue = info.CompareValue;
                    switch (info.CompareType)
                    {
                        case "==":
                            if (value.ToString() == cmpValue)
                            {
                                ColorValue = info.ColorValue;
                                return ColorValue;
                            }
                            break;
                        case "<>":
                            // A null CompareValue makes <> match every cell.
                            if (value.ToString() != cmpValue)
                            {
                                ColorValue = info.ColorValue;
                                return ColorValue;
                            }
                            break;
                    }
                }
                #endregion
            }
            if (string.IsNullOrWhiteSpace(ColorValue))
            {
                return dfColorValue;
            }
            return ColorValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns colorValue when fInputValue relates to fCMPValue as compareType states,
        /// otherwise the dfColorValue argument, which hides the field of the same name. For
        /// example, ("&gt;=", 5, 5, d, c) gives c. An unknown operator gives the default.
        /// </summary>
        private string Compare(string compareType, double fInputValue, double fCMPValue, string dfColorValue, string colorValue)
        {
            string ColorValue = dfColorValue;
            switch (compareType)
            {
                case "==":
                    if (fInputValue == fCMPValue)
                    {
                        ColorValue = colorValue;
                    }
                    break;
                case "<>":
                    if (fInputValue != fCMPValue)
                    {
                        ColorValue = colorValue;
                    }
                    break;
                case ">":
                    if (fInputValue > fCMPValue)
                    {
                        ColorValue = colorValue;
                    }
                    break;
                case "<":
                    if (fInputValue < fCMPValue)
                    {
                        ColorValue = colorValue;
                    }
                    break;
                case ">=":
                    if (fInputValue >= fCMPValue)
                    {
                        ColorValue = colorValue;
                    }
                    break;
                case "<=":
                    if (fInputValue <= fCMPValue)
                    {
                        ColorValue = colorValue;
                    }
                    break;
            }
            return ColorValue;
        }
    }
}
