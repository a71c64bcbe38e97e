/*
 * Shows an XY coordinate-frame ROI over an image view, with an origin handle, X and Y axis
 * handles, arrowheads and labels. Values are stored in image pixels and drawn in canvas units by
 * multiplying by owner.Radio. The control itself sits at the origin, so the axis tips are placed
 * relative to it. A drag runs from a handle calling BeginDrag, through the parent Canvas's
 * MouseMove, to MouseUp, which fires OnTheSizeChange only if something moved. Static members draw
 * a temporary path for a new ROI and turn it into a DorderixXYParameter when the mouse is
 * released.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;


namespace LanvoTo.ImageView
{
    /// <summary>
    /// DorderixXY.xaml 的交互逻辑
    /// </summary>
    public partial class DorderixXY : DorderixROIBase, RectangleRoi, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Signature of OnTheSizeChange; DoCallBack passes the control's DataContext as Param.
        /// </summary>
        public delegate void SizeChange(object Param);

        #region 依赖属性

        #region 原点

        /// <summary>
        /// Origin in image-pixel coordinates; changing it moves the whole control on the canvas.
        /// </summary>
        public static readonly DependencyProperty OriginPointProperty =
            DependencyProperty.Register("OriginPoint",
                typeof(Point), typeof(DorderixXY),
                new PropertyMetadata(new Point(), OnOriginPointChanged));

        public Point OriginPoint
        {
            get { return (Point)GetValue(OriginPointProperty); }
            set { SetValue(OriginPointProperty, value); }
        }

        private static void OnOriginPointChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DorderixXY).OnChangOriginPoint();
        }

        /// <summary>
        /// Maps the pixel origin to canvas units at the pixel centre: for OriginPoint (4.5, 4.5)
        /// and Radio 2, Left and Top both become (4.5 + 0.5) * 2 = 10.
        /// </summary>
        private void OnChangOriginPoint()
        {
            double left = (OriginPoint.X + 0.5) * owner.Radio;
            // Infinite results are not applied, so the previous position stays.
            if (!double.IsInfinity(left))
                SetValue(Canvas.LeftProperty, left);

            double top = (OriginPoint.Y + 0.5) * owner.Radio;
            if (!double.IsInfinity(top))
                SetValue(Canvas.TopProperty, top);
        }
        #endregion

        #region X方向

        /// <summary>
        /// Direction and length of the X axis in image pixels, relative to OriginPoint.
        /// </summary>
        public static readonly DependencyProperty XVectorProperty =
            DependencyProperty.Register("XVector",
                typeof(Point), typeof(DorderixXY),
                new PropertyMetadata(new Point(), OnXVectorChanged));

        public Point XVector
        {
            get { return (Point)GetValue(XVectorProperty); }
            set { SetValue(XVectorProperty, value); }
        }

        private static void OnXVectorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DorderixXY).OnChangXVector();
        }

        /// <summary>
        /// Converts the vector to canvas units relative to the control, moves the X handle to that
        /// tip, then redraws the arrowhead and label. For XVector (10, 0) and Radio 2 the tip is
        /// (20, 0).
        /// </summary>
        private void OnChangXVector()
        {
            XPointE = new Point(XVector.X*owner.Radio, XVector.Y*owner.Radio);
            XRec.X = XPointE.X;
            XRec.Y = XPointE.Y;
            ChangeXArrow();
        }
        #endregion

        #region Y方向

        /// <summary>
        /// Direction and length of the Y axis in image pixels, relative to OriginPoint, handled
        /// like XVector.
        /// </summary>
        public static readonly DependencyProperty YVectorProperty =
            DependencyProperty.Register("YVector",
                typeof(Point), typeof(DorderixXY),
                new PropertyMetadata(new Point(), OnYVectorChanged));

        public Point YVector
        {
            get { return (Point)GetValue(YVectorProperty); }
            set { SetValue(YVectorProperty, value); }
        }

        private static void OnYVectorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DorderixXY).OnChangYVector();
        }

        /// <summary>
        /// Same steps as OnChangXVector, applied to the Y handle and arrow.
        /// </summary>
        private void OnChangYVector()
        {
            YPointE = new Point(YVector.X*owner.Radio, YVector.Y*owner.Radio);
            YRec.X = YPointE.X;
            YRec.Y = YPointE.Y;
            ChangeYArrow();
        }
        #endregion

        #endregion
        #region 属性

        /// <summary>
        /// xy总控件
        /// </summary>
        private List<Control> childControlList = new List<Control>();

        /// <summary>
        /// 当前操控的控件
        /// </summary>
        private IArea curControl = null;

        /// <summary>
        /// 当前操作类型
        /// </summary>
        private string curType = "";

        /// <summary>
        /// 箭头长度
        /// </summary>
        private double arrowLenth = 12;

        /// <summary>
        /// 箭头长度
        /// </summary>
        private double ArrowLenth
        {
            // Arrow length in canvas units, derived by OnScaleChange from the fixed 12 so
            // arrowheads keep one on-screen size; it is 0 until the first scale change.
            get;
            set;
        }

        /// <summary>
        /// 方形控件的宽度
        /// </summary>
        private double _recWidth = 0;
        public double recWidth
        {
            get
            {
                // 0 means not yet read; the "dwidth" resource is looked up on first access and
                // cached.
                if (_recWidth == 0)
                {
                    _recWidth = (double)this.FindResource("dwidth");
                }
                return _recWidth;
            }
        }

        /// <summary>
        /// 回调函数
        /// </summary>
        public SizeChange OnTheSizeChange;
        #endregion

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The point setters below call this only when the value actually changes.
        /// </summary>
        public void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #region 方向的Point

        private Point _XPointE;
        /// <summary>
        /// Tip of the X axis in canvas units relative to the control; XMPoint1 and XMPoint2 are the
        /// two arrowhead barb ends around it.
        /// </summary>
        public Point XPointE
        {
            get
            {
                return _XPointE;
            }
            set
            {
                if (_XPointE != value)
                {
                    _XPointE = value;
                    NotifyPropertyChanged("XPointE");
                }
            }
        }

        private Point _XMPoint1;
        public Point XMPoint1
        {
            get
            {
                return _XMPoint1;
            }
            set
            {
                if (_XMPoint1 != value)
                {
                    _XMPoint1 = value;
                    NotifyPropertyChanged("XMPoint1");
                }
            }
        }

        private Point _XMPoint2;
        public Point XMPoint2
        {
            get
            {
                return _XMPoint2;
            }
            set
            {
                if (_XMPoint2 != value)
                {
                    _XMPoint2 = value;
                    NotifyPropertyChanged("XMPoint2");
                }
            }
        }

        /// <summary>
        /// Tip of the Y axis in canvas units; YMPoint1 and YMPoint2 are its barb ends.
        /// </summary>
        private Point _YPointE;
        public Point YPointE
        {
            get
            {
                return _YPointE;
            }
            set
            {
                if (_YPointE != value)
                {
                    _YPointE = value;
                    NotifyPropertyChanged("YPointE");
                }
            }
        }

        private Point _YMPoint1;
        public Point YMPoint1
        {
            get
            {
                return _YMPoint1;
            }
            set
            {
                if (_YMPoint1 != value)
                {
                    _YMPoint1 = value;
                    NotifyPropertyChanged("YMPoint1");
                }
            }
        }

        private Point _YMPoint2;
        public Point YMPoint2
        {
            get
            {
                return _YMPoint2;
            }
            set
            {
                if (_YMPoint2 != value)
                {
                    _YMPoint2 = value;
                    NotifyPropertyChanged("YMPoint2");
                }
            }
        }

        #endregion

        #region 构造函数

        /// <summary>
        /// Each handle is told its container, so a press on a handle can call back into BeginDrag.
        /// </summary>
        public DorderixXY()
        {
            InitializeComponent();

            //添加子元素
            childControlList.Add(moveRec);
            childControlList.Add(XRec);
            childControlList.Add(YRec);
            foreach (IArea area in childControlList)
            {
                area.Container = this;
            }

            //初始化布局
            SetValue(Canvas.LeftProperty, (double)0);
            SetValue(Canvas.TopProperty, (double)0);
            // Starts at the canvas corner with zero size until OriginPoint moves it.
            Width = 0;
            Height = 0;
        }
        #endregion

        /// <summary>
        /// Hooks each handle and this control to the owner's scale changes; does nothing while
        /// owner is null, so it has to run after owner is assigned.
        /// </summary>
        public void Init()
        {
            if (owner != null)
            {
                foreach (var item in childControlList)
                {
                    IArea area = item as IArea;
                    owner.OnScaleChange += area.OnScaleChange;
                }
                owner.OnScaleChange += OnScaleChange;
            }
        }
        #region 大小改变

        /// <summary>
        /// Keeps lines one screen pixel wide and arrows 12 screen pixels long by dividing by the
        /// total zoom. ScaleX 2 with view scale 1.5 gives thickness 1/3 and ArrowLenth 4. A Tag
        /// that is not a double counts as view scale 1.
        /// </summary>
        public void OnScaleChange(object sender, object Tag)
        {
            double viewScale = 1;
            if (Tag is double)
            {
                viewScale = (double)Tag;
            }
            double thickness = 1 / ((sender as ScaleTransform).ScaleX * viewScale);
            PathFillColor.StrokeThickness = thickness;
            ArrowLenth = arrowLenth * thickness;
            ChangeXArrow();
            ChangeYArrow();
        }

        #region 模拟绘制

        /// <summary>
        /// Static drawing state shared by all instances, so only one new XY ROI can be drawn at a
        /// time.
        /// </summary>
        public static DorderixImageView Owner
        {
            get;
            set;
        }

        private static Point MouseDownPoint
        {
            get;
            set;
        }

        private static bool IsMoved
        {
            get;
            set;
        }

        public static Path substitute;
        /// <summary>
        /// Starts the drawing. It subscribes the static handlers, then adds a path running X tip
        /// (StartPoint), origin (segment 0), Y tip (segment 1), all collapsed on the press point
        /// until the mouse moves.
        /// </summary>
        public static void InitSubstitute(DorderixImageView view, Point mouseDownPoint)
        {
            Owner = view;

            Owner.OnScaleChange += OnScaleChangeSubstitute;
            Owner.OnDrawRoi_MouseMoveChange += OnDrawROISubstitute_MouseMove;
            Owner.OnDrawRoi_MouseUpChange += OnDrawROISubstitute_MouseUp;

            MouseDownPoint = mouseDownPoint;

            substitute = new Path();
            GeometryGroup aGeometryGroup = new GeometryGroup();
            PathGeometry pg = new PathGeometry();

            PathFigure pf = new PathFigure();
            //设置X方向起始的位置
            pf.StartPoint = mouseDownPoint;
            aGeometryGroup.Children.Add(pg);
            pg.Figures.Add(pf);
            pf.Segments.Add(new LineSegment { Point = mouseDownPoint });
            pf.Segments.Add(new LineSegment { Point = mouseDownPoint });
            substitute.Data = aGeometryGroup;
            substitute.Stroke = SubstituteBrush;
            // Stroke starts at one screen pixel for the current zoom.
            substitute.StrokeThickness = 1 / (Owner.ScaleTransform.ScaleX * Owner.ViewScale);
            IsMoved = false;
            Owner.AddROIChild(substitute);
        }

        /// <summary>
        /// Ends the drawing, removes the temporary path and unsubscribes the handlers. A parameter
        /// is built and added to RoiList only if the mouse moved, so a plain click creates nothing.
        /// </summary>
        static void OnDrawROISubstitute_MouseUp(object sender, MouseEventArgs e)
        {
            if (Owner == null) return;

            Owner.IsDrawRoi = false;
            Owner.RemoveROIChild(substitute);
            Owner.SourceImage.ReleaseMouseCapture();
            Owner.OnScaleChange -= OnScaleChangeSubstitute;
            Owner.OnDrawRoi_MouseUpChange -= OnDrawROISubstitute_MouseUp;
            Owner.OnDrawRoi_MouseMoveChange -= OnDrawROISubstitute_MouseMove;

            if (IsMoved)
            {
                // Uses the owner's parameter object if it returns one, otherwise a new default.
                DorderixXYParameter param = Owner.DoGetExtendROIParam(RoiUIType.DorderixXY) as DorderixXYParameter;
                if (param == null)
                {
                    param = new DorderixXYParameter();
                }
                PathGeometry aPathGeometry = (substitute.Data as GeometryGroup).Children[0] as PathGeometry;
                PathFigure aPathFigure = aPathGeometry.Figures[0];
                LineSegment p = aPathFigure.Segments[0] as LineSegment;
                LineSegment q = aPathFigure.Segments[1] as LineSegment;

                // Converts the canvas points back to image pixels, the reverse of
                // OnChangOriginPoint. A press at (10, 10) and release at (30, 10) with Radio 2
                // give origin (4.5, 4.5), XVector (10, 0) and YVector (0, 10).
                param.OriginPoint = new Point(p.Point.X / Owner.Radio - 0.5, p.Point.Y / Owner.Radio - 0.5);
                param.XVector = new Point((aPathFigure.StartPoint.X - p.Point.X) / Owner.Radio, (aPathFigure.StartPoint.Y - p.Point.Y) / Owner.Radio);
                param.YVector = new Point((q.Point.X - p.Point.X) / Owner.Radio, (q.Point.Y - p.Point.Y) / Owner.Radio);
                Owner.RoiList.Add(param);
            }

            // Clearing the static state lets the next InitSubstitute start fresh.
            Owner = null;
            substitute = null;
        }

        /// <summary>
        /// Cancels a drawing in progress with the same cleanup as mouse-up but adds no parameter;
        /// Owner has to be set when this is called.
        /// </summary>
        public static void DoFinishSubstitute()
        {
            Owner.IsDrawRoi = false;
            Owner.RemoveROIChild(substitute);
            Owner.SourceImage.ReleaseMouseCapture();
            Owner.OnScaleChange -= OnScaleChangeSubstitute;
            Owner.OnDrawRoi_MouseUpChange -= OnDrawROISubstitute_MouseUp;
            Owner.OnDrawRoi_MouseMoveChange -= OnDrawROISubstitute_MouseMove;
            Owner = null;
            substitute = null;
        }

        /// <summary>
        /// Ignores moves while no image is loaded. The X tip follows the mouse, and the Y tip is
        /// the mouse position rotated 90° about the press point, so the axes stay perpendicular and
        /// equally long. In WPF's y-down space, moving 20 units right puts the Y tip 20 units below
        /// the press point.
        /// </summary>
        static void OnDrawROISubstitute_MouseMove(object sender, MouseEventArgs e)
        {
            if (Owner.SourceImage.Source == null) return;
            if (!IsMoved) IsMoved = true;
            Point MousePoint = e.GetPosition(Owner.SourceImage);

            if (substitute != null)
            {
                try
                {
                    PathGeometry aPathGeometry = (substitute.Data as GeometryGroup).Children[0] as PathGeometry;
                    PathFigure p = aPathGeometry.Figures[0];
                    LineSegment q = p.Segments[1] as LineSegment;
                    p.StartPoint = MousePoint;
                    RotateTransform rt = new RotateTransform();
                    rt.Angle = 90;
                    rt.CenterX = MouseDownPoint.X;
                    rt.CenterY = MouseDownPoint.Y;
                    q.Point = rt.Transform(MousePoint);
                }
                catch { }
            }
        }

        /// <summary>
        /// Keeps the temporary path one screen pixel wide if the zoom changes during drawing.
        /// </summary>
        static void OnScaleChangeSubstitute(object sender, object Tag)
        {
            double viewScale = 1;
            if (Tag is double)
            {
                viewScale = (double)Tag;
            }
            substitute.StrokeThickness = 1 / ((sender as ScaleTransform).ScaleX * viewScale);
        }
        #endregion

        #endregion

        #region 坐标方向

        #region X方向

        /// <summary>
        /// 初始化X方向的坐标轴
        /// </summary>
        private void ChangeXArrow()
        {
            // Unit vector from the tip back toward the origin; the arrowhead is built along it.
            Vector reserveX = new Point(0, 0) - XVector;
            reserveX.Normalize();

            // The barb ends are a point ArrowLenth back from the tip, rotated +30° and −30° about
            // the tip. With tip (20, 0) and ArrowLenth 12 they are about (9.6, −6) and (9.6, 6).
            RotateTransform rt = new RotateTransform { CenterX = XPointE.X, CenterY = XPointE.Y, Angle = 30 };
            Point pp = XPointE + reserveX * ArrowLenth;
            XMPoint1 = rt.Transform(pp);
            XMPoint2 = rt.Inverse.Transform(pp);

            // The label is measured at font size ArrowLenth, so it scales together with the arrow.
            Size textSize = DorderixImageView.GetTextDisplaySize(t1.Text, this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch, ArrowLenth);
            // The label anchor is one text height past the tip along the axis, turned −90° about
            // the tip so it sits beside the axis. The axis angle from +X is then given to r1.
            rt.Angle = -90;
            rt.CenterX = XPointE.X;
            rt.CenterY = XPointE.Y;
            Vector vector = -reserveX;
            Vector xx = XPointE - new Point(0, 0) + textSize.Height * vector;
            Point pt = rt.Transform(new Point(xx.X, xx.Y));
            double angle = Vector.AngleBetween(new Vector(1, 0), vector);

            Canvas.SetLeft(t1, pt.X);
            Canvas.SetTop(t1, pt.Y);
            t1.FontSize = ArrowLenth;
            r1.Angle = angle;
        }
        #endregion

        #region Y方向

        /// <summary>
        /// 初始化Y方向的坐标轴
        /// </summary>
        private void ChangeYArrow()
        {
            // Builds the barbs the same way as ChangeXArrow, for the Y tip.
            Vector reserveY = new Point(0, 0) - YVector;
            reserveY.Normalize();

            RotateTransform rt = new RotateTransform { CenterX = YPointE.X, CenterY = YPointE.Y, Angle = 30 };
            Point pp = YPointE + reserveY * ArrowLenth;
            YMPoint1 = rt.Transform(pp);
            YMPoint2 = rt.Inverse.Transform(pp);

            Size textSize = DorderixImageView.GetTextDisplaySize(t2.Text, this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch, ArrowLenth);

            // Unlike the X label, the anchor is turned +90° and pushed one text width further
            // along the axis. r2 gets the angle from +Y minus 90, so for YVector (0, 10) it is
            // −90.
            rt.Angle = 90;
            rt.CenterX = YPointE.X;
            rt.CenterY = YPointE.Y;
            Vector vector = -reserveY;
            Vector xx = YPointE - new Point(0, 0) + textSize.Height * vector;
            Point pt = rt.Transform(new Point(xx.X, xx.Y)) + textSize.Width * vector;
            double angle = Vector.AngleBetween(new Vector(0, 1), vector);

            Canvas.SetLeft(t2, pt.X);
            Canvas.SetTop(t2, pt.Y);
            t2.FontSize = ArrowLenth;
            r2.Angle = angle - 90;
        }
        #endregion

        #endregion

        #region 处理事件

        /// <summary>
        /// Passes the DataContext to the OnTheSizeChange subscriber; MouseUp calls this only after
        /// a drag changed a value.
        /// </summary>
        public void DoCallBack()
        {
            if (OnTheSizeChange != null)
            {
                OnTheSizeChange(this.DataContext);
            }
        }

        /// <summary>
        /// 设置当前操作对象
        /// </summary>
        /// <param name="rectangleArea">被按下的矩形</param>
        public void BeginDrag(FrameworkElement rectangleArea, MouseEventArgs e)
        {
            // Called from a handle's press. It clears the change flag and records the handle's
            // name so zparent_MouseMove knows which value to edit. It also captures the mouse so
            // later moves and the release reach this control even off its bounds.
            IsParamChanged = false;
            isDragging = true;
            curType = rectangleArea.Name;
            curControl = rectangleArea as IArea;
            this.CaptureMouse();
        }

        #endregion

        #region xmal的事件

        /// <summary>
        /// 当前Canvas控件加载完成时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Finds the nearest Canvas ancestor once and listens to its MouseMove, so drags follow
            // the pointer across the whole canvas; the null check keeps a repeated Loaded from
            // subscribing again.
            if (parent == null)
            {
                //父控件
                DependencyObject obj = VisualTreeHelper.GetParent(this);
                while (true)
                {
                    if (obj is Canvas)
                    {
                        break;
                    }
                    obj = VisualTreeHelper.GetParent(obj);
                }
                parent = obj as Canvas;
                parent.MouseMove += zparent_MouseMove;
            }
        }

        private void zparent_MouseMove(object sender, MouseEventArgs e)
        {
            double top = 0;
            double left = 0;
            if (isDragging)
            {
                // The handle centre is recovered as the pointer minus the press position inside
                // the handle, plus half the handle size.
                Point pt = e.GetPosition(parent);

                switch (curType)
                {
                    case "moveRec":
                        top = pt.Y - moveRec.CurPoint.Y + moveRec.Height / 2;
                        left = pt.X - moveRec.CurPoint.X + moveRec.Width / 2;
                        // The origin uses the pixel-centre mapping of OnChangOriginPoint in
                        // reverse.
                        OriginPoint = new Point(left / owner.Radio - 0.5, top / owner.Radio - 0.5);
                        break;
                    case "XRec":
                        top = pt.Y - XRec.CurPoint.Y + XRec.Height / 2;
                        left = pt.X - XRec.CurPoint.X + XRec.Width / 2;
                        // Axis vectors are measured from the control's Canvas.Left/Top, which is
                        // the origin, then converted to pixels.
                        XVector = new Point((left - Canvas.GetLeft(this)) / owner.Radio, (top - Canvas.GetTop(this)) / owner.Radio);
                        break;
                    case "YRec":
                        top = pt.Y - YRec.CurPoint.Y + YRec.Height / 2;
                        left = pt.X - YRec.CurPoint.X + YRec.Width / 2;
                        YVector = new Point((left - Canvas.GetLeft(this)) / owner.Radio, (top - Canvas.GetTop(this)) / owner.Radio);
                        break;
                    default:
                        break;
                }
                // Marks that the drag changed something so MouseUp fires the callback.
                IsParamChanged = true;
            }
        }

        /// <summary>
        /// 鼠标进入时显示操作块
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // Handles are shown only while the pointer is over the control.
            moveRec.Opacity = 1;
            XRec.Opacity = 1;
            YRec.Opacity = 1;
        }

        /// <summary>
        /// 鼠标离开时隐藏操作块
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            moveRec.Opacity = 0;
            XRec.Opacity = 0;
            YRec.Opacity = 0;
        }

        /// <summary>
        /// Ends a drag: un-presses the handle, fires DoCallBack only if a move happened, and
        /// releases the capture taken in BeginDrag.
        /// </summary>
        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (isDragging)
            {
                if (curControl != null)
                {
                    curControl.IsPressed = false;
                }
                isDragging = false;

                if (IsParamChanged)
                {
                    DoCallBack();
                }
                this.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// 鼠标 左键  按下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Selects and focuses the ROI; when no handle drag is active, the press is re-raised
            // on the image and reported to the owner as an ROI click.
            IsSelected = true;
            this.Focus();
            // 触发imageView事件
            if (!isDragging)
            {
                owner.SourceImage.RaiseEvent(e);
                owner.DoRoiClick(this, e);
            }
        }
        #endregion xmal的事件
    }
}
