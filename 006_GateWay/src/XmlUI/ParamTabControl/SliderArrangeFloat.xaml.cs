/*
 * Range input for decimal values. It has two numeric boxes, T1 and T2, bound two-way to StartValue
 * and EndValue, and a slider in a dropdown popup. The number of decimal places in the box bindings
 * comes from DecimalDigits. When the popup opens, the slider width is set to match the combo box.
 * When it closes, any pending text in the boxes is pushed to the source before the start and end
 * change handlers run.
 */
namespace GateWay.XmlUI.ParamTabControl
{
    using System;
    using System.Linq;
    using System.Text;

 
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using GateWay.Control;
    
    
    public partial class SliderArrangeFloat : SliderArrangeBase, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {

        /// <summary>
        /// Defaults to 2, which formats as "0.00". It is read only when T1 or T2 loads, so a later
        /// change does not reformat.
        /// </summary>
        public static readonly DependencyProperty DecimalDigitsProperty = DependencyProperty.Register("DecimalDigits", typeof(int), typeof(SliderArrangeFloat), new PropertyMetadata(2));
        public int DecimalDigits
        {
            get { return (int)GetValue(DecimalDigitsProperty); }
            set { SetValue(DecimalDigitsProperty, value); }
        }

        public static readonly DependencyProperty NeedSliderProperty = DependencyProperty.Register("NeedSlider", typeof(bool), typeof(SliderArrangeFloat), new PropertyMetadata(true));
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
            // ActualWidth is cut down to a whole number of pixels.
            this.SilderWidth = (int)CBox.ActualWidth;
            this.ClipSilder();
        }

        protected override void T1_Loaded(object sender, RoutedEventArgs e)
        {
            // Any exception is swallowed, so a box may end up without its binding.
            try
            {
                base.T1_Loaded(sender, e);

                this.T1?.SetBinding(NumericControl.TextProperty, new Binding("StartValue")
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

                this.T2?.SetBinding(NumericControl.TextProperty, new Binding("EndValue")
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

        /// <summary>
        /// Gets the decimal string format
        /// </summary>
        /// <param name="n">N</param>
        private string GetDecimalStr(int n)
        {
            // Traces: n = 2 gives "0.00", n = 0 gives "0.", and n = 3 or any n outside 0 to 9
            // gives "0.000".
            string result = "0.000";
            if (n != 3 && n >= 0 && n < 10)
            {
                StringBuilder stringBuilder = new StringBuilder("0.");
                while (n > 0)
                {
                    n--;
                    stringBuilder.Append('0');
                }

                return stringBuilder.ToString();
            }

            return result;
        }
        private void PART_Popup_Closed(object sender, EventArgs e)
        {
            // Pushing the text first means the change handlers see values the user typed but has
            // not yet committed.
            this.T1?.ForceUpdateSource();
            this.T2?.ForceUpdateSource();
            this.DoStartValueChange();
            this.DoEndValueChange();
        }

        private void CBox_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A click in the text part of the combo box opens the dropdown. The text part is found
            // by checking the original source's type name.
            if (e.OriginalSource?.ToString()?.Contains("TextBoxView") == true)
            {
                if (!CBox.IsDropDownOpen)
                {
                    CBox.IsDropDownOpen = true;
                }
            }
        }
    }
}
