/*
 * A draggable handle for ROI controls that centres itself on its X/Y dependency properties and
 * rotates by Angle about its centre. It resizes its inner drawing inversely to the zoom so it
 * keeps a fixed on-screen size. A press stores the press offset in CurPoint and hands the drag to
 * its Container through BeginDrag; the container clears IsPressed on release.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace LanvoTo.ImageView
{
    /// <summary>
    /// MoveArea.xaml 的交互逻辑
    /// </summary>
    public partial class MoveArea : UserControl, IArea, System.ComponentModel.INotifyPropertyChanged
    {
        #region 依赖属性
        #region 角度
        // Using a DependencyProperty as the backing store for Angle.
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty AngleProperty =
             DependencyProperty.Register("Angle", typeof(double),
             typeof(MoveArea), new PropertyMetadata((double)0, OnAngleChanged));

        public double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }
        private static void OnAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MoveArea).ChangeAngle();
        }
        /// <summary>
        /// Rotates about the control's centre using Width and Height as they are when Angle
        /// changes.
        /// </summary>
        private void ChangeAngle()
        {
            tlt.CenterX = this.Width / 2;
            tlt.CenterY = this.Height / 2;
            tlt.Angle = Angle;
        }

        #endregion

        #region 坐标x

        // Using a DependencyProperty as the backing store for X.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty XProperty =
       DependencyProperty.Register("X", typeof(double), typeof(MoveArea),
       new PropertyMetadata(double.MinValue, OnXChanged));

        /// <summary>
        /// Centre X on the canvas; the double.MinValue default means Canvas.Left is not touched
        /// until a value is assigned.
        /// </summary>
        public double X
        {
            get { return (double)GetValue(XProperty); }
            set { SetValue(XProperty, value); }
        }
        private static void OnXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MoveArea).ChangeX();
        }
        private void ChangeX()
        {
            //左侧的距离应该是当前的坐标-长度的一半
            SetValue(Canvas.LeftProperty, (X - this.Width / 2));
        }
        #endregion

        #region 坐标Y

        // Using a DependencyProperty as the backing store for Y.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty YProperty =
       DependencyProperty.Register("Y", typeof(double), typeof(MoveArea),
       new PropertyMetadata(double.MinValue, OnYChanged));

        public double Y
        {
            get { return (double)GetValue(YProperty); }
            set { SetValue(YProperty, value); }
        }
        private static void OnYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MoveArea).ChangeY();
        }
        /// <summary>
        /// Centres the handle vertically on Y, as ChangeX does horizontally.
        /// </summary>
        private void ChangeY()
        {
            SetValue(Canvas.TopProperty, (Y - this.Height / 2));
        }
        #endregion
        #endregion
        #region 成员变量
        /// <summary>
        /// 当前的比例
        /// </summary>
        private double ScaleX = 1;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region 构造函数

        public MoveArea()
        {
            InitializeComponent();
        }
        #endregion

        #region 属性

        /// <summary>
        /// 按下
        /// </summary>
        private bool _IsPressed = false;
        /// <summary>
        /// Notifies on every assignment, even when the value is unchanged.
        /// </summary>
        public bool IsPressed
        {
            get
            {
                return _IsPressed;
            }
            set
            {
                _IsPressed = value;
                NotifyPropertyChanged("IsPressed");
            }
        }
        /// <summary>
        /// 位置
        /// </summary>
        public int Index
        {
            get;
            set;
        }

        #endregion

        #region 方法
        public Point OldPoint
        {
            get;
            set;
        }

        public double OldRateX
        {
            get;
            set;
        }

        public double OldRateY
        {
            get;
            set;
        }
        /// <summary>
        /// Stores the combined zoom (transform ScaleX times the view scale from Tag, or 1 when Tag
        /// is not a double) and resizes the drawing.
        /// </summary>
        public void OnScaleChange(object sender, object Tag)
        {
            double viewScale = 1;
            if (Tag is double)
            {
                viewScale = (double)Tag;
            }
            ScaleX = (sender as ScaleTransform).ScaleX * viewScale;
            SetScaleUI();
        }

        /// <summary>
        /// Design width captured in UserControl_Loaded; SetScaleUI divides it by the zoom.
        /// </summary>
        private double InitWidth = 0;

        private void SetScaleUI()
        {
            SetScaleUI(ScaleX);
        }
        /// <summary>
        /// Keeps the handle one size on screen. With InitWidth 10 and Scale 4, view becomes 2.5 by
        /// 2.5 units with a 0.5 stroke, i.e. 10 and 2 screen pixels. A Scale of 0 is stored but
        /// returns before any division.
        /// </summary>
        public void SetScaleUI(double Scale)
        {
            ScaleX = Scale;
            if (Scale == 0)
            {
                return;
            }
            //坐标等于当前的像素  / 当前缩放比例
            cview.StrokeThickness = 2 / Scale;
            view.Width = InitWidth / Scale;
            view.Height = view.Width;
        }

        /// <summary>
        /// Press position inside this handle; the container uses it to recover the handle centre
        /// while dragging.
        /// </summary>
        public Point CurPoint
        {
            get;
            set;
        }
        public Control Container
        {
            get;
            set;
        }
        #endregion

        #region 事件

        /// <summary>
        /// Only a RectangleRoi container can drag; the press point is stored before BeginDrag so
        /// the first move already has it.
        /// </summary>
        private void view_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Container is RectangleRoi)
            {
                IsPressed = true;
                CurPoint = e.GetPosition(this);
                (Container as RectangleRoi).BeginDrag(this, e);
            }
        }
        /// <summary>
        /// Records the design width and sizes view for the current zoom; a ScaleX of 0 makes the
        /// quotient infinite, and then the unscaled size is used.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            InitWidth = this.Width;
            if (double.IsInfinity(this.Width / ScaleX))
                view.Width = this.Width;
            else
                view.Width = this.Width / ScaleX;
            if (double.IsInfinity(this.Height / ScaleX))
                view.Height = this.Height;
            else
                view.Height = this.Height / ScaleX;
        }
        #endregion

    }
}
