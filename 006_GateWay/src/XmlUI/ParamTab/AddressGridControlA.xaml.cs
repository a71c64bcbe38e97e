/*
 * A single address cell that exposes AddressID, AddressWidth and MyBordBrush as dependency
 * properties, so XAML bindings and AddressNormalControlA can set them. Hovering sets MyBordBrush
 * to true and leaving sets it back to false, which lets bound visuals react to the pointer.
 */
using GateWay.XmlParser.ParamTab;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GateWay.XmlUI.ParamTab
{
    /// <summary>
    /// AddressGridControlA.xaml 的交互逻辑
    /// </summary>
    public partial class AddressGridControlA : UserControl
    {
        /// <summary>
        /// Defaults to -1 until a binding or caller assigns an address.
        /// </summary>
        public static readonly DependencyProperty AddressIDProperty =
          DependencyProperty.Register("AddressID",
                                      typeof(int),
                                       typeof(AddressGridControlA),
                                      //绑定数据对象
                                      new PropertyMetadata(-1));

        /// <summary>
        /// Defaults to 100. AddressNormalControlA raises it to 200 while full screen and restores
        /// it to 100 afterwards.
        /// </summary>
        public static readonly DependencyProperty AddressWidthProperty =
         DependencyProperty.Register("AddressWidth",
                                     typeof(double),
                                      typeof(AddressGridControlA),
                                     //绑定数据对象
                                     new PropertyMetadata(100.0));

        /// <summary>
        /// A bool despite its name: true while the pointer is over the cell. BordBrushConverter
        /// maps a bool of this kind to a black or transparent brush.
        /// </summary>
        public static readonly DependencyProperty MyBordBrushProperty =
                  DependencyProperty.Register("MyBordBrush",
                                              typeof(bool),
                                              typeof(AddressGridControlA),
                                              //绑定数据对象
                                              new PropertyMetadata(false));

        public AddressGridControlA()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// 地址
        /// </summary>
        public int AddressID
        {
            get { return (int)GetValue(AddressIDProperty); }
            set { SetValue(AddressIDProperty, value); }
        }


        /// <summary>
        /// 地址宽度
        /// </summary>
        public double AddressWidth
        {
            get { return (double)GetValue(AddressWidthProperty); }
            set { SetValue(AddressWidthProperty, value); }
        }

        public bool MyBordBrush
        {
            set { SetValue(MyBordBrushProperty, value); }
            get { return (bool)GetValue(MyBordBrushProperty); }
        }

        /// <summary>
        /// The handlers are named for Grid events and change only MyBordBrush, so any visible
        /// effect comes from bindings on that property.
        /// </summary>
        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            MyBordBrush = true;
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            MyBordBrush = false;
        }
    }
}
