using System.Windows;
using System.Windows.Controls;

namespace GateWay.Control
{
    /// <summary>
    /// The number box of the range sliders: its Text is bound to the slider value, and
    /// ForceUpdateSource writes the typed text back before the box loses focus. A range rule reads
    /// its limits: Minimum..Maximum always, MinValue..MaxValue (the XML's) when
    /// IsNeedCheckExtremumByXML is set; by default nothing is out of range.
    /// </summary>
    public class NumericControl : TextBox
    {
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(NumericControl), new PropertyMetadata(double.MinValue));
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(NumericControl), new PropertyMetadata(double.MaxValue));
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(double), typeof(NumericControl), new PropertyMetadata(double.MinValue));
        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(double), typeof(NumericControl), new PropertyMetadata(double.MaxValue));
        public static readonly DependencyProperty IsNeedCheckExtremumByXMLProperty =
            DependencyProperty.Register("IsNeedCheckExtremumByXML", typeof(bool), typeof(NumericControl), new PropertyMetadata(false));

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public bool IsNeedCheckExtremumByXML
        {
            get { return (bool)GetValue(IsNeedCheckExtremumByXMLProperty); }
            set { SetValue(IsNeedCheckExtremumByXMLProperty, value); }
        }

        public void ForceUpdateSource()
        {
            GetBindingExpression(TextProperty)?.UpdateSource();
        }
    }
}
