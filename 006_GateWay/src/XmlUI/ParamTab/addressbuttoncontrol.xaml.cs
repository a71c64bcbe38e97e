/*
 * A WPF user control that acts as one address slot. It shows "+" under the mouse while the slot is
 * free and enabled, and paints a grey background when disabled. IsEnable is a dependency property,
 * and its CLR setter also repaints the grid. The constructor binds the grid's IsEnabled to
 * IsEnable. IsUsed, AddressID and Index are plain fields that the owner sets; they raise no
 * notifications.
 */
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;

namespace GateWay.XmlUI.ParamTab
{
    /// <summary>
    /// AddressButtonControl.xaml 的交互逻辑
    /// </summary>
    public partial class AddressButtonControl : UserControl
    {
        /// <summary>
        /// Defaults to true and has no change callback, so the background is repainted only when
        /// the value is set through the IsEnable CLR setter.
        /// </summary>
        public static readonly DependencyProperty IsEnableProperty =
               DependencyProperty.Register("IsEnable", typeof(bool), typeof(AddressButtonControl), new PropertyMetadata(true));

        // 是否可用
		public bool IsEnable
		{
			get
			{
				return (bool)GetValue(IsEnableProperty);
			}
			set
			{
				SetValue(IsEnableProperty, value);
                // WPF bindings, styles and direct SetValue calls bypass this setter, so this
                // repaint only happens for code that assigns IsEnable itself.
                if (value == false)
                {
                    this.myGrid.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFE1E1E2"));
                }
                else
                {
                    myGrid.Background = Brushes.Transparent;
                }
                
            }
		}

        /// <summary>
        /// 所属数据源列表
        /// </summary>
        public AddressRowControl Owner { get; set; }


        #region 私有变量

        /// <summary>
        /// AddressID starts at -1 and Index at 0 until the owner assigns them.
        /// </summary>
        private bool isUsed = false; // 是否使用
        private int addressID = -1; // 地址ID
        private int index = 0; // 行索引

        #endregion
        #region 公有属性

        /// <summary>
        /// 当前行被使用
        /// </summary>
        public bool IsUsed
        {
            get { return isUsed; }
            set
            {
                // Changing IsUsed does not refresh addressText, so the slot keeps showing "+" or
                // "" until the next mouse enter or leave.
                if (isUsed != value)
                {
                    isUsed = value;
                }
                
            }
        }

        /// <summary>
        /// 地址Id
        /// </summary>
        public int AddressID
        {
            get { return addressID; }
            set
            {
                if (value != addressID)
                {
                    this.addressID = value;
                }
            }
        }

        /// <summary>
        /// 行索引
        /// </summary>
        public int Index
        {
            get { return index; }
            set
            {
                this.index = value;
            }
        }

        #endregion

        public AddressButtonControl()
        {
            // InitializeComponent must run before the binding below, because it creates myGrid.
            // Binding the grid's IsEnabled to IsEnable makes the grid stop taking input when the
            // slot is disabled.
            InitializeComponent();                        

            // binding数据
            myGrid.SetBinding(Grid.IsEnabledProperty, new Binding("IsEnable") { Source = this });            
        }

        /// <summary>
        /// 当有鼠标控制进入的时候显示"+"
        /// </summary>
        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            // "+" appears only when the slot is both unused and enabled.
            if (!IsUsed && IsEnable)
            {
                addressText.Text = "+";
            }
        }

        /// <summary>
        /// 当有鼠标离开的时候消除"+"
        /// </summary>
        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving does not check IsEnable, so any "+" is cleared. A used slot keeps its text.
            if (!IsUsed)
            {                
                addressText.Text = "";
            }
        }
    }
}
