/*
 * A toggle control whose checked state is bound two-way to a data-context property named at run
 * time through DataName. It shows OnContent or OffContent as its two states, and it forwards the
 * inner check and uncheck events through OnCheckedChange.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;


using System.Windows.Markup;

namespace GateWay.XmlUI.ParamTabControl
{
  public partial class BooleanControl : UserControl,IComponentConnector
    {
        public delegate void IsCheckedChange(object sender, RoutedEventArgs e);

        /// <summary>
        /// #Region 依赖项定义
        /// </summary>
        public string DataName
        {
            get { return (string)GetValue(DataNameProperty); }
            set { SetValue(DataNameProperty, value); }
        }
        public static readonly DependencyProperty DataNameProperty =
            DependencyProperty.Register("DataName", typeof(string),typeof(BooleanControl), new UIPropertyMetadata(null, OnDataNamePropertyChanged));
        private static void OnDataNamePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BooleanControl booleanControl = d as BooleanControl;
            // 根据传入的name值，动态的设置依赖项属性IsCheckedProperty绑定的路径，实现控件的重用
            Binding binding = new Binding();
            // TwoWay绑定模式，使得这个依赖项具有“双向”的绑定效果
            binding.Mode = BindingMode.TwoWay;
            // The path is built from DataName's new value with no Source, so it resolves against
            // the control's DataContext. A null DataName would fail here at ToString.
            binding.Path =new PropertyPath(e.NewValue.ToString());
            // Setting a new DataName replaces the previous binding, so one control can be pointed
            // at different properties.
            booleanControl.SetBinding(IsCheckedProperty, binding);
        }

        public object OffContent
        {
            get
            {
                return GetValue(OffContentProperty);
            }
            set
            {
                SetValue(OffContentProperty, value);
            }
        }
        public static readonly DependencyProperty OffContentProperty =
            DependencyProperty.Register("OffContent", typeof(object), typeof(BooleanControl), new PropertyMetadata(null));

       public event IsCheckedChange OnCheckedChange;

        public object OnContent
        {
            get
            {
                return GetValue(OnContentProperty);
            }
            set
            {
                SetValue(OnContentProperty, value);
            }
        }
        public static readonly DependencyProperty OnContentProperty =
            DependencyProperty.Register("OnContent", typeof(object), typeof(BooleanControl), new PropertyMetadata(null));

       
        /// <summary>
        /// 构造方法
        /// </summary>
        public BooleanControl()
        {
            InitializeComponent();
        }

        public bool IsChecked
        {
            get
            {
                return (bool)GetValue(IsCheckedProperty);
            }
            set
            {
                SetValue(IsCheckedProperty, value);
            }
        }
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(BooleanControl),new PropertyMetadata(false));
        
        /// <summary>
        /// The inner control is passed on as the sender, not this BooleanControl; handlers read the
        /// state from that sender or from IsChecked.
        /// </summary>
        private void TO_Checked(object sender, RoutedEventArgs e)
        {
            if (OnCheckedChange != null)
                OnCheckedChange(sender, e);
        }

        /// <summary>
        /// Checking and unchecking raise the same event, so handlers must read the current state to
        /// tell them apart.
        /// </summary>
        private void TO_Unchecked(object sender, RoutedEventArgs e)
        {
            if (OnCheckedChange != null)
                OnCheckedChange(sender, e);
        }
    }
}
