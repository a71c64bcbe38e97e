/*
 * A WPF user control that shows one AddressInfo entry. Its border colour, name, tooltip, value,
 * delete-button visibility and column width are dependency properties that the view can bind to.
 * Setting AddressMode to 0–3 recolours the border from AddressDataSetBase.gridColorArray. Moving
 * the mouse in shows the delete button (when isBtnVisible allows it) and a black border; moving it
 * out hides both. A click on the grid or on the delete button first shows a message box, then
 * raises OnMouseClick or OnDeleteClick with DataSource as Param.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Apps.Interface;
using GateWay.XmlParser.ParamTab;
using GateWay.Data.Common;

namespace GateWay.XmlUI.ParamTab
{
    /// <summary>
    /// AddressControl.xaml 的交互逻辑
    /// </summary>
    public partial class AddressControl : UserControl
    {
        /// <summary>
        /// Defaults to null. The click events pass this value through unchanged, so handlers may
        /// receive a null Param.
        /// </summary>
        public static readonly DependencyProperty DataSourceProperty = 
                                DependencyProperty.Register("DataSource", typeof(AddressInfo), typeof(AddressControl), new PropertyMetadata(null));

        /// <summary>
        /// Defaults to 1. WPF does not run OnAddressModeChanged for the default value, so
        /// AddressColor keeps its green default until AddressMode is changed.
        /// </summary>
        public static readonly DependencyProperty AddressModeProperty =
            DependencyProperty.Register("AddressMode", typeof(int), typeof(AddressControl), new PropertyMetadata(1, OnAddressModeChanged));

        public static readonly DependencyProperty AddressColorProperty =
                DependencyProperty.Register("AddressColor", typeof(Brush), typeof(AddressControl), new PropertyMetadata((Brush)(new BrushConverter().ConvertFromString("#FF48B500"))));

        public static readonly DependencyProperty AddressNameProperty = 
            DependencyProperty.Register("AddressName", typeof(string), typeof(AddressControl), new PropertyMetadata(""));

        public static readonly DependencyProperty AddressToolTipsProperty =
               DependencyProperty.Register("AddressToolTips", typeof(string), typeof(AddressControl), new PropertyMetadata(""));

        public static readonly DependencyProperty AddressValueProperty =
            DependencyProperty.Register("AddressValue", typeof(object), typeof(AddressControl), new PropertyMetadata(null));

        /// <summary>
        /// Registered as object with a default of false. The DeleteBtnVisible getter casts to bool,
        /// so only bool values should be stored here.
        /// </summary>
        public static readonly DependencyProperty DeleteBtnVisibleProperty =
                DependencyProperty.Register("DeleteBtnVisible", typeof(object), typeof(AddressControl), new PropertyMetadata(false));

        //列宽
        public static readonly DependencyProperty ColumnWidthProperty =
               DependencyProperty.Register("ColumnWidth", typeof(double), typeof(AddressControl), new PropertyMetadata((double)(71-13)));

        /// <summary>
        /// A plain field rather than a dependency property. When false, hovering never shows the
        /// delete button, but the border still turns black.
        /// </summary>
        public bool isBtnVisible = true;

        /// <summary>
        /// Both events send the current DataSource in ObjectEventArgs.Param.
        /// </summary>
        public event ObjectEventHandler OnMouseClick;
        public event ObjectEventHandler OnDeleteClick;

        /// <summary>
        /// 地址控件
        /// </summary>
        /// <param name="width"></param>
        public AddressControl(double width)
        {
            InitializeComponent();
            // The constructor has no parameterless overload, so the width must be supplied in
            // code. It overrides the 58 default column width.
            this.ColumnWidth = width;
        }

		/// <summary>
        /// 数据源
        /// </summary>
		public AddressInfo DataSource
		{
			get
			{
				return (AddressInfo)GetValue(DataSourceProperty);
			}
			set
			{
				SetValue(DataSourceProperty, value);
			}
		}


        /// <summary>
		/// 地址类型
		/// </summary>
		public int AddressMode
		{
			get
			{
				return (int)GetValue(AddressModeProperty);
			}
			set
			{
                SetValue(AddressModeProperty, value);
			}
		}

        /// <summary>
        /// 地址边框颜色
        /// </summary>
        public Brush AddressColor
        {
            get
            {
                return (Brush)GetValue(AddressColorProperty);
            }
            set
            {
                SetValue(AddressColorProperty, value);
            }
        }

        /// <summary>
        /// 地址名称
        /// </summary>
        public string AddressName
        {
            get
            {
                return (string)GetValue(AddressNameProperty);
            }
            set
            {
                SetValue(AddressNameProperty, value);
            }
        }


        /// <summary>
        /// 地址名称提示
        /// </summary>
        public string AddressToolTips
        {
            get
            {
                return (string)GetValue(AddressToolTipsProperty);
            }
            set
            {
                SetValue(AddressToolTipsProperty, value);
            }
        }

        /// <summary>
        /// 地址的值
        /// </summary>
        public object AddressValue
        {
            get
            {
                return GetValue(AddressValueProperty);
            }
            set
            {
                SetValue(AddressValueProperty, value);
            }
        }

        /// <summary>
        /// 删除按钮是否可见
        /// </summary>
        public bool DeleteBtnVisible
        {
            get
            {
                return (bool)GetValue(DeleteBtnVisibleProperty);
            }
            set
            {
                SetValue(DeleteBtnVisibleProperty, value);
            }
        }

        /// <summary>
        /// AddressModeProperty改变
        /// </summary>
		private static void OnAddressModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
            if (e.NewValue == null)
                return;
            var control = (AddressControl)d;
            // Only modes 0 to 3 pick a colour; any other value leaves AddressColor unchanged. For
            // example, mode 2 parses gridColorArray[2] as a colour string, which must be valid or
            // ColorConverter throws.
            if ((int)e.NewValue >= 0 && (int)e.NewValue < 4)
            {
                control.AddressColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(AddressDataSetBase.gridColorArray[(int)e.NewValue]));
            }
        }

        /// <summary>
		/// 地址整体宽
		/// </summary>
		public double ColumnWidth
        {
            get
            {
                return (double)GetValue(ColumnWidthProperty);
            }
            set
            {
                SetValue(ColumnWidthProperty, value);
            }
        }


        /// <summary>
        /// 单击编辑Click
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // MessageBox.Show is modal, so OnMouseClick fires only after the user closes the box.
            MessageBox.Show("编辑地址");
            if (OnMouseClick != null)
                OnMouseClick(new ObjectEventArgs() { Param = DataSource });
        }


        /// <summary>
        /// 删除Click
        /// </summary>
        private void BtnDel_Click(object sender, RoutedEventArgs e)
        {
            // The same modal order applies here: OnDeleteClick is raised after the box is
            // dismissed.
            MessageBox.Show("删除地址");
            if (OnDeleteClick != null)
                OnDeleteClick(new ObjectEventArgs() { Param = DataSource });
        }

        private void Grid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The delete button is shown only while isBtnVisible is true; the border changes
            // regardless.
            if (isBtnVisible)
            {
                DeleteBtnVisible = true;
            }
            borde.BorderBrush = new SolidColorBrush(Colors.Black);
        }
        private void Grid_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Leaving always hides the delete button and clears the border, whatever isBtnVisible
            // is.
            DeleteBtnVisible = false;
            borde.BorderBrush = new SolidColorBrush(Colors.Transparent);
        }
    }
}
