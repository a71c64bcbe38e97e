/*
 * A name cell for one address, exposing DataSource, NameWidth, AddressName and AddressID as
 * dependency properties for XAML binding. Hovering reveals the btnDel button and draws a black
 * border on borde. Leaving hides the button again and sets the border to transparent, so the
 * delete action is reachable only while the pointer is over the cell.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GateWay.XmlUI.ParamTab
{
    /// <summary>
    /// AddressNameControl.xaml 的交互逻辑
    /// </summary>
    public partial class AddressNameControl : UserControl
    {
        /// <summary>
        /// Untyped data source, null by default; the code here never reads it.
        /// </summary>
        public static readonly DependencyProperty DataSourceProperty =
         DependencyProperty.Register("DataSource",
                                     typeof(object),
                                     typeof(AddressNameControl),
                                     //绑定数据对象
                                     new PropertyMetadata(null));


        /// <summary>
        /// Defaults to 80 until bound or set.
        /// </summary>
        public static readonly DependencyProperty NameWidthProperty =
          DependencyProperty.Register("NameWidth",
                                      typeof(double),
                                      typeof(AddressNameControl),
                                      //绑定数据对象
                                      new PropertyMetadata(80.0));

        /// <summary>
        /// Defaults to an empty string.
        /// </summary>
        public static readonly DependencyProperty AddressNameProperty =
           DependencyProperty.Register("AddressName",
                                       typeof(string),
                                       typeof(AddressNameControl),
                                       //绑定数据对象
                                       new PropertyMetadata(""));

        /// <summary>
        /// Defaults to -1 until an address is bound.
        /// </summary>
        public static readonly DependencyProperty AddressIDProperty =
           DependencyProperty.Register("AddressID",
                                       typeof(int),
                                       typeof(AddressNameControl),
                                       //绑定数据对象
                                       new PropertyMetadata(-1));
        public AddressNameControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// 数据源
        /// </summary>
        public object DataSource
        {
            get { return GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        /// <summary>
        /// 名称宽度
        /// </summary>
        public double NameWidth
        {
            get { return (double)GetValue(NameWidthProperty); }
            set { SetValue(NameWidthProperty, value); }
        }

        /// <summary>
        /// 名称
        /// </summary>
        public string AddressName
        {
            get { return (string)GetValue(AddressNameProperty); }
            set { SetValue(AddressNameProperty, value); }
        }

        /// <summary>
        /// 地址
        /// </summary>
        public int AddressID
        {
            get { return (int)GetValue(AddressIDProperty); }
            set { SetValue(AddressIDProperty, value); }
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            // The delete button exists in the layout at all times but is visible only during
            // hover.
            btnDel.Visibility = Visibility.Visible;
            // A new brush is created on each enter and leave.
            borde.BorderBrush = new SolidColorBrush(Colors.Black);
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            // Collapsed rather than Hidden, so the button takes no layout space when the pointer
            // is away.
            btnDel.Visibility = Visibility.Collapsed;
            borde.BorderBrush = new SolidColorBrush(Colors.Transparent);
        }

    }
}
