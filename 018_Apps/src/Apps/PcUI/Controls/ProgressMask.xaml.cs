using System.Windows;
using System.Windows.Controls;

namespace Apps.PcUI.Controls
{
    /// <summary>
    /// A dimmed layer over a window while a long job runs (a solution loads or saves): its message
    /// and a progress bar of Value in percent. It takes the mouse from what lies under it.
    /// </summary>
    public partial class ProgressMask : UserControl
    {
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(ProgressMask), new PropertyMetadata(null));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(ProgressMask), new PropertyMetadata(0.0));

        public ProgressMask()
        {
            InitializeComponent();
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }
}
