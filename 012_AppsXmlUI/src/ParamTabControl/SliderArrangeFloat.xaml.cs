/*
 * Range editor for floating-point values built on SliderArrangeBase. The two NumericControl fields
 * T1 and T2 are bound two-way to StartValue and EndValue with a fixed-decimal format, and a
 * drop-down popup holds the slider. Opening the popup sizes the slider to the combo box; closing
 * it forces the typed text into the source and then runs the base start and end change handlers.
 * UserTempConverter formats doubles with three decimals.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using GateWay.Control;

namespace Apps.XmlUI.ParamTabControl
{
    /// <summary>
    /// SliderArrangeFloat.xaml 的交互逻辑
    /// </summary>
    public partial class SliderArrangeFloat : SliderArrangeBase
    {
        /// <summary>
        /// Number of decimal places shown in both fields, default 2; it is read only when each
        /// field loads, so later changes do not reformat bindings already made.
        /// </summary>
        public static readonly DependencyProperty DecimalDigitsProperty =
                DependencyProperty.Register("DecimalDigits",
                typeof(int),
                typeof(SliderArrangeFloat), new PropertyMetadata(2));
        public int DecimalDigits
        {
            get { return (int)GetValue(DecimalDigitsProperty); }
            set { SetValue(DecimalDigitsProperty, value); }
        }


        public static readonly DependencyProperty NeedSliderProperty =
DependencyProperty.Register("NeedSlider",
typeof(bool),
typeof(SliderArrangeFloat), new PropertyMetadata(true));
        public bool NeedSlider
        {
            get { return (bool)GetValue(NeedSliderProperty); }
            set { SetValue(NeedSliderProperty, value); }
        }

        public SliderArrangeFloat()
        {
            InitializeComponent();
        }
        private void PART_Popup_Opened(object sender, EventArgs e)
        {
            // The slider width follows the combo box's current width, truncated to int, before
            // ClipSilder runs.
            SilderWidth = (int)CBox.ActualWidth;
            ClipSilder();
       
        }
        protected override void T1_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                base.T1_Loaded(sender, e);
                // The binding is set after the base Loaded logic; any exception is swallowed,
                // leaving the field unbound while loading continues.
                T1?.SetBinding(NumericControl.TextProperty, new Binding("StartValue")
                {
                    Source = this,
                    Mode = BindingMode.TwoWay,
                    StringFormat = GetDecimalStr(DecimalDigits)
                });

            }
            catch
            {

            }
        }
        protected override void T2_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                base.T2_Loaded(sender, e);
                T2?.SetBinding(NumericControl.TextProperty, new Binding("EndValue")
                {
                    Source = this,
                    Mode = BindingMode.TwoWay,
                    StringFormat = GetDecimalStr(DecimalDigits)
                });

            }
            catch
            {

            }
        }
        private string GetDecimalStr(int n)
        {
            // Builds a format with n zeros after the point, e.g. n = 2 gives 0.00 and n = 5 gives
            // 0.00000, while n = 0 gives "0." with no digits; negative n or n of 10 and above fall
            // back to 0.000, and n = 3 takes that same string by shortcut.
            string str = "0.000";
            if (n == 3 || n < 0 || n >= 10)
            {
                return str;
            }

            StringBuilder builder = new StringBuilder("0.");
            while (n-- > 0)
            {
                builder.Append('0');
            }
            return builder.ToString();
        }
        private void PART_Popup_Closed(object sender, EventArgs e)
        {
            // Text typed while the popup was open is written into StartValue and EndValue first,
            // so the change handlers below see the edited values.
            T1?.ForceUpdateSource();
            T2?.ForceUpdateSource();
            DoStartValueChange();
            DoEndValueChange();
        }

        private void CBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            //当点击的空白区域时弹出
            if (e.OriginalSource?.ToString()?.Contains("TextBoxView") == true)
            {
                // Reached only when the click's original source has a string form containing
                // TextBoxView, the inner text area of the combo box; other clicks keep their
                // default handling.
                if (!CBox.IsDropDownOpen)
                {
                    CBox.IsDropDownOpen = true;
                }

            }
        }
    }

    /// <summary>
    /// Converter for doubles: Convert casts and formats with three decimals, so 1.5 shows as 1.500,
    /// and throws if the value is not a boxed double; ConvertBack returns null when the input
    /// cannot be converted to a double.
    /// </summary>
    public class UserTempConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((double)value).ToString("F3");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                return System.Convert.ToDouble(value);
            }
            catch
            {
                return null;
            }
        }
    }
}
