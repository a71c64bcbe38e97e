/*
 * Provides a rotation handle shown inside a RectangleRoi. Its rotate cursor comes from an embedded
 * image, X and Y set its center, and Angle rotates the tlt transform about the control's center.
 * Zoom changes reach OnScaleChange, which divides the stroke width and the inner view's size by
 * the current scale so the handle keeps its on-screen size. A mouse press asks the RectangleRoi
 * container to start a drag.
 */
namespace LanvoTo.ImageView
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;



    using Apps.Localization;
    /// <summary>
    /// 旋转区域
    /// </summary>
    public partial class SpinArea : UserControl, IArea, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Current effective zoom. It starts at 1, so UserControl_Loaded divides by 1 until a scale
        /// event arrives.
        /// </summary>
        private double ScaleX = 1;
        public SpinArea()
        {
            this.InitializeComponent();
            this.Cursor = GetRotateCursor();
        }

        /// <summary>
        /// Builds the cursor once and caches it in the static mycursor, so every instance shares
        /// one cursor; the resource stream is disposed once the cursor exists.
        /// </summary>
        public static Cursor GetRotateCursor()
        {
            if (mycursor == null)
            {
                System.IO.Stream streamCursor = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("VM.PcUI.Resources.鼠标旋转箭头.png");
                System.Drawing.Bitmap cursorFile = (System.Drawing.Bitmap)System.Drawing.Image.FromStream(streamCursor);
                mycursor = BitmapCursor.CreateBmpCursor(cursorFile);
                streamCursor.Dispose();
            }
            return mycursor;
        }
        /// <summary>
        /// 索引
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// 上次坐标值
        /// </summary>
        public Point OldPoint { get; set; }
        /// <summary>
        /// 水平比例
        /// </summary>
        public double OldRateX { get; set; }
        /// <summary>
        /// 垂直比例
        /// </summary>
        public double OldRateY { get; set; }


        /// <summary>
        /// The effective scale is the transform's ScaleX times an optional double Tag, e.g. ScaleX
        /// 2 with Tag 1.5 gives 3; a Tag of any other type counts as 1. sender must be a
        /// ScaleTransform.
        /// </summary>
        public void OnScaleChange(object sender, object Tag)
        {
            double scale = 1;
            if (Tag is double)
            {
                scale = (double)Tag;
            }
            ScaleX = (sender as ScaleTransform).ScaleX * scale;
            SetScaleUI();

        }

        private void SetScaleUI()
        {
            SetScaleUI(ScaleX);
        }

        private static System.Windows.Input.Cursor mycursor = null;

        private bool _IsPressed;
        /// <summary>
        /// 按下
        /// </summary>
        public bool IsPressed
        {
            get { return _IsPressed; }
            set
            {
                _IsPressed = value;
                NotifyPropertyChanged("IsPressed");
            }
        }
        double InitWidth;
        double InitHeight;
        /// <summary>
        /// 设置样式
        /// </summary>
        /// <param name="Scale"></param>
        public void SetScaleUI(double Scale)
        {
            // Sizes are divided by the scale, e.g. scale 4 gives a 0.5 stroke and a view a quarter
            // of its loaded size. A scale of 0 is stored but leaves the UI unchanged. Before
            // Loaded, InitWidth and InitHeight are 0, so the view collapses until
            // UserControl_Loaded runs.
            ScaleX = Scale;
            if (Scale == 0)
                return;
            cview.StrokeThickness =  2 / Scale;
            view.Width = InitWidth /Scale;
            view.Height = InitHeight /Scale;
        }

        public double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Angle.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty AngleProperty =
            DependencyProperty.Register("Angle", typeof(double), typeof(SpinArea), new PropertyMetadata(0.0,
                                                                               new PropertyChangedCallback(OnAngleChanged)));
        private static void OnAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SpinArea).ChangeAngle();
        }
        /// <summary>
        /// The pivot uses the Width and Height current at this moment; a later resize does not move
        /// it until Angle changes again.
        /// </summary>
        private void ChangeAngle()
        {
            tlt.CenterX = this.Width / 2;
            tlt.CenterY = this.Height / 2;
            tlt.Angle = Angle;
        }
        public double X
        {
            get { return (double)GetValue(XProperty); }
            set { SetValue(XProperty, value); }
        }

        // Using a DependencyProperty as the backing store for X.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty XProperty =
            DependencyProperty.Register("X", typeof(double), typeof(SpinArea), new PropertyMetadata(double.MinValue,
                                                                               new PropertyChangedCallback(OnXChanged)));
        private static void OnXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SpinArea).ChangeX();
        }
        /// <summary>
        /// X is the handle's center, so Canvas.Left is X minus half the width, e.g. X 100 and Width
        /// 20 give 90. The MinValue default raises no callback, so nothing moves until X is first
        /// set.
        /// </summary>
        private void ChangeX()
        {
            double tv = X - this.Width / 2;
            if (!double.IsInfinity(tv))
            {
                SetValue(Canvas.LeftProperty, tv);
            }
        }
        public double Y
        {
            get { return (double)GetValue(YProperty); }
            set { SetValue(YProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Y.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty YProperty =
            DependencyProperty.Register("Y", typeof(double), typeof(SpinArea), new PropertyMetadata(double.MinValue,
                                                                               new PropertyChangedCallback(OnYChanged)));
        private static void OnYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SpinArea).ChangeY();
        }
        /// <summary>
        /// Same as ChangeX, for Y and Canvas.Top.
        /// </summary>
        private void ChangeY()
        {
            double tv = Y - this.Height / 2;
            if (!double.IsInfinity(tv))
            {
                SetValue(Canvas.TopProperty, tv);
            }
        }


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
        private void view_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a RectangleRoi host reacts. CurPoint is stored before BeginDrag so the host can read
            // where the press happened.
            if (Container is RectangleRoi)
            {
                CurPoint = e.GetPosition(this);
                (Container as RectangleRoi).BeginDrag(this, e);
                IsPressed = true;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Records the loaded size for later SetScaleUI calls, then sizes view for the current
            // ScaleX, keeping the unscaled size when the division is infinite (ScaleX 0 with a
            // non-zero size).
            InitWidth = this.Width;
            InitHeight = this.Height;
            if (double.IsInfinity(this.Width / ScaleX))
                view.Width = this.Width;
            else view.Width = this.Width / ScaleX;
            if (double.IsInfinity(this.Height / ScaleX))
                view.Height = this.Height;
            else view.Height = this.Height / ScaleX;
        }
    }
}
