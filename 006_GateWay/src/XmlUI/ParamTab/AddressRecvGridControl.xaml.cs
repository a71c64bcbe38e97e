/*
 * A received-data cell that exposes DataSource, AddressID and AddressRecvData as dependency
 * properties. The register's received message and its address can therefore be bound from XAML.
 * Entering the cell draws a black border on borde and leaving sets it to transparent, giving hover
 * feedback without changing any data.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GateWay.XmlUI.ParamTab
{
    /// <summary>
    /// AddressRecvGridControl.xaml 的交互逻辑
    /// </summary>
    public partial class AddressRecvGridControl : UserControl
    {
        /// <summary>
        /// Untyped and null by default; the code here never reads it.
        /// </summary>
        public static readonly DependencyProperty DataSourceProperty =
        DependencyProperty.Register("DataSource",
                                    typeof(object),
                                    typeof(AddressRecvGridControl),
                                    //绑定数据对象
                                    new PropertyMetadata(null));

        /// <summary>
        /// Defaults to -1 until an address is assigned.
        /// </summary>
        public static readonly DependencyProperty AddressIDProperty =
         DependencyProperty.Register("AddressID",
                                     typeof(int),
                                     typeof(AddressRecvGridControl),
                                     new PropertyMetadata(-1));

        /// <summary>
        /// Defaults to an empty string, so an unset cell shows no text.
        /// </summary>
        public static readonly DependencyProperty AddressRecvDataProperty =
            DependencyProperty.Register("AddressRecvData",
                                        typeof(string),
                                        typeof(AddressRecvGridControl),
                                        new PropertyMetadata(""));

        public AddressRecvGridControl()
        {
            this.InitializeComponent();
        }

        public object DataSource
        {
            get { return GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        /// <summary>
        /// 寄存器接收消息地址
        /// </summary>
        public int AddressID
        {
            get { return (int)GetValue(AddressIDProperty); }
            set { SetValue(AddressIDProperty, value); }
        }

        /// <summary>
        /// 寄存器接收消息内容
        /// </summary>
        public string AddressRecvData
        {
            get { return (string)GetValue(AddressRecvDataProperty); }
            set { SetValue(AddressRecvDataProperty, value); }
        }

        /// <summary>
        /// A new brush is created on each hover change.
        /// </summary>
        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            borde.BorderBrush = new SolidColorBrush(Colors.Black);
        }

        /// <summary>
        /// Transparent keeps the border's size while hiding it.
        /// </summary>
        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            borde.BorderBrush = new SolidColorBrush(Colors.Transparent);
        }
    }
}
