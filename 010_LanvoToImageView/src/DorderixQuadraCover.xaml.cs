/*
 * Groups four child boxes, box1 to box4, into one canvas that the rest of the program handles as a
 * single rectangle ROI. The owner, Init, SetROITypeUI and Dispose calls go out to all four boxes.
 * A size change in any box comes back through OnTheSizeChange, which carries this cover's
 * DataContext in place of the box's own parameter. Width, height, origin and angle are held as
 * four groups of dependency properties, one group per box, so bindings can target each box's
 * geometry. The constructor must run InitializeComponent before anything touches the boxes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LanvoTo.ImageView
{
    /// <summary>
    /// DorderixQuadrupleCover.xaml 的交互逻辑
    /// </summary>
    public partial class DorderixQuadraCover : Canvas, IDisposable, RectangleRoi
    {
        /// <summary>
        /// A plain public delegate field, not an event, so any holder can overwrite or invoke it;
        /// it is called with this cover's DataContext whenever a box reports a size change or
        /// DoCallBack runs.
        /// </summary>
        public SizeChange OnTheSizeChange;
        public delegate void SizeChange(object Param);

        /// <summary>
        /// Public delegate field for left-button presses on the frame; subscribers combine with +=
        /// and must check for null before invoking.
        /// </summary>
        public FremeMouseLeftButtonDown OnFremeMouseLeftButtonDown;
        public delegate void FremeMouseLeftButtonDown(MouseButtonEventArgs e);


        /// <summary>
        /// Disposes each of the four boxes in turn; if one throws, the boxes after it are not
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            box1.Dispose();
            box2.Dispose();
            box3.Dispose();
            box4.Dispose();

        }

        #region DependencyProperty

        /// <summary>
        /// Geometry of the first box; all sixteen geometry properties default to 0 or Point(0, 0)
        /// and register no change callback, so setting them runs no code in this class.
        /// </summary>
        public static readonly DependencyProperty WidthFirstProperty =
        DependencyProperty.Register("WidthFirst", typeof(double), typeof(DorderixQuadraCover), new PropertyMetadata(0.0));
        public double WidthFirst
        {
            get { return (double)GetValue(WidthFirstProperty); }
            set { SetValue(WidthFirstProperty, value); }
        }

        public static readonly DependencyProperty HeightFirstProperty =
        DependencyProperty.Register("HeightFirst", typeof(double), typeof(DorderixQuadraCover), new PropertyMetadata(0.0));
        public double HeightFirst
        {
            get { return (double)GetValue(HeightFirstProperty); }
            set { SetValue(HeightFirstProperty, value); }
        }

        public static readonly DependencyProperty OriginPointFirstProperty =
        DependencyProperty.Register("OriginPointFirst", typeof(Point), typeof(DorderixQuadraCover), new PropertyMetadata(new Point(0, 0)));
        public Point OriginPointFirst
        {
            get { return (Point)GetValue(OriginPointFirstProperty); }
            set { SetValue(OriginPointFirstProperty, value); }
        }

        public static readonly DependencyProperty AngleFirstProperty =
        DependencyProperty.Register("AngleFirst", typeof(double), typeof(DorderixQuadraCover), new PropertyMetadata(0.0));
        public double AngleFirst
        {
            get { return (double)GetValue(AngleFirstProperty); }
            set { SetValue(AngleFirstProperty, value); }
        }

        public static readonly DependencyProperty WidthSecondProperty =
        DependencyProperty.Register("WidthSecond", typeof(double), typeof(DorderixQuadraCover), new PropertyMetadata(0.0));
        public double WidthSecond
        {
            get { return (double)GetValue(WidthSecondProperty); }
            set { SetValue(WidthSecondProperty, value); }
        }

        public static readonly DependencyProperty HeightSecondProperty =
        DependencyProperty.Register("HeightSecond", typeof(double), typeof(DorderixQuadraCover), new PropertyMetadata(0.0));
        public double HeightSecond
        {
            get { return (double)GetValue(HeightSecondProperty); }
            set { SetValue(HeightSecondProperty, value); }
        }

        public static readonly DependencyProperty OriginPointSecondProperty =
        DependencyProperty.Register("OriginPointSecond", typeof(Point), typeof(DorderixQuadraCover), new PropertyMetadata(new Point(0, 0)));
        public Point OriginPointSecond
        {
            get { return (Point)GetValue(OriginPointSecondProperty); }
            set { SetValue(OriginPointSecondProperty, value); }
        }

        public static readonly DependencyProperty AngleSecondProperty =
        DependencyProperty.Register("AngleSecond", typeof(double), typeof(DorderixQuadraCover), new PropertyMetadata(0.0));
        public double AngleSecond
        {
            get { return (double)GetValue(AngleSecondProperty); }
            set { SetValue(AngleSecondProperty, value); }
        }

        public static readonly DependencyProperty WidthThirdProperty =
        DependencyProperty.Register("WidthThird", typeof(double), typeof(DorderixQuadraCover), new PropertyMetadata(0.0));
        public double WidthThird
        {
            get { return (double)GetValue(WidthThirdProperty); }
            set { SetValue(WidthThirdProperty, value); }
        }

        public static readonly DependencyProperty HeightThirdProperty =
        DependencyProperty.Register("HeightThird", typeof(double), typeof(DorderixQuadraCover), new PropertyMetadata(0.0));
        public double HeightThird
        {
            get { return (double)GetValue(HeightThirdProperty); }
            set { SetValue(HeightThirdProperty, value); }
        }

        public static readonly DependencyProperty OriginPointThirdProperty =
        DependencyProperty.Register("OriginPointThird", typeof(Point), typeof(DorderixQuadraCover), new PropertyMetadata(new Point(0, 0)));
        public Point OriginPointThird
        {
            get { return (Point)GetValue(OriginPointThirdProperty); }
            set { SetValue(OriginPointThirdProperty, value); }
        }

        public static readonly DependencyProperty AngleThirdProperty =
        DependencyProperty.Register("AngleThird", typeof(double), typeof(DorderixQuadraCover), new PropertyMetadata(0.0));
        public double AngleThird
        {
            get { return (double)GetValue(AngleThirdProperty); }
            set { SetValue(AngleThirdProperty, value); }
        }

        public static readonly DependencyProperty WidthFourthProperty =
        DependencyProperty.Register("WidthFourth", typeof(double), typeof(DorderixQuadraCover), new PropertyMetadata(0.0));
        public double WidthFourth
        {
            get { return (double)GetValue(WidthFourthProperty); }
            set { SetValue(WidthFourthProperty, value); }
        }

        public static readonly DependencyProperty HeightFourthProperty =
        DependencyProperty.Register("HeightFourth", typeof(double), typeof(DorderixQuadraCover), new PropertyMetadata(0.0));
        public double HeightFourth
        {
            get { return (double)GetValue(HeightFourthProperty); }
            set { SetValue(HeightFourthProperty, value); }
        }

        public static readonly DependencyProperty OriginPointFourthProperty =
        DependencyProperty.Register("OriginPointFourth", typeof(Point), typeof(DorderixQuadraCover), new PropertyMetadata(new Point(0, 0)));
        public Point OriginPointFourth
        {
            get { return (Point)GetValue(OriginPointFourthProperty); }
            set { SetValue(OriginPointFourthProperty, value); }
        }

        public static readonly DependencyProperty AngleFourthProperty =
        DependencyProperty.Register("AngleFourth", typeof(double), typeof(DorderixQuadraCover), new PropertyMetadata(0.0));
        public double AngleFourth
        {
            get { return (double)GetValue(AngleFourthProperty); }
            set { SetValue(AngleFourthProperty, value); }
        }

        /// <summary>
        /// Nullable flag defaulting to true; the metadata default is a boxed bool, which the bool?
        /// property type accepts.
        /// </summary>
        public static readonly DependencyProperty SignProperty =
        DependencyProperty.Register("Sign", typeof(bool?), typeof(DorderixQuadraCover), new PropertyMetadata(true));

        public bool? Sign
        {
            get { return (bool?)GetValue(SignProperty); }
            set { SetValue(SignProperty, value); }
        }

        /// <summary>
        /// Unlike the property of the same name on DorderixROIBase, no callback is registered here,
        /// so setting it to false does not collapse the cover by itself.
        /// </summary>
        public static readonly DependencyProperty TIsVisibleProperty =
        DependencyProperty.Register("TIsVisible", typeof(Boolean), typeof(DorderixQuadraCover), new PropertyMetadata(true));

        public bool TIsVisible
        {
            get { return (bool)GetValue(TIsVisibleProperty); }
            set { SetValue(TIsVisibleProperty, value); }
        }

        /// <summary>
        /// No change callback is registered here, so selecting the cover does not move keyboard
        /// focus the way DorderixROIBase does.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
       DependencyProperty.Register("IsSelected", typeof(bool), typeof(DorderixQuadraCover), new PropertyMetadata(false));
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// The getter reads only box1, and the setter writes the same value to all four boxes so
        /// that box1 speaks for the group; an owner set directly on another box is not seen here.
        /// </summary>
        public DorderixImageView owner
        {
            get
            {
                return box1.owner;
            }
            set
            {
                box1.owner = value;
                box2.owner = value;
                box3.owner = value;
                box4.owner = value;
            }
        }
        #endregion DependencyProperty

        /// <summary>
        /// InitializeComponent must come first because it creates box1 to box4 from the markup;
        /// subscribing before it would dereference null fields.
        /// </summary>
        public DorderixQuadraCover()
        {
            this.InitializeComponent();
            box1.OnTheSizeChange += new DorderixCover.SizeChange(OnBoxSizeChange);
            box2.OnTheSizeChange += new DorderixCover.SizeChange(OnBoxSizeChange);
            box3.OnTheSizeChange += new DorderixCover.SizeChange(OnBoxSizeChange);
            box4.OnTheSizeChange += new DorderixCover.SizeChange(OnBoxSizeChange);

        }

        /// <summary>
        /// The Param sent by the box is dropped, so a subscriber learns that some box changed size
        /// but not which one; it always receives this cover's DataContext.
        /// </summary>
        private void OnBoxSizeChange(object Param)
        {
            if (OnTheSizeChange != null)
            {
                OnTheSizeChange(this.DataContext);
            }
        }

        /// <summary>
        /// Raises the same notification as a box size change, on demand, for callers that changed
        /// the geometry themselves.
        /// </summary>
        public void DoCallBack()
        {
            if (OnTheSizeChange!=null)
            {
                OnTheSizeChange(this.DataContext);
            }
        }

        /// <summary>
        /// Runs each box's own Init, in order box1 to box4.
        /// </summary>
        public void Init()
        {
            box1.Init();
            box2.Init();
            box3.Init();
            box4.Init();
        }


        /// <summary>
        /// Internal, so only this assembly can switch the UI mode; the same mode reaches all four
        /// boxes, which keeps their Delete and copy rules in step.
        /// </summary>
        internal void SetROITypeUI(ROITypeUIEnum ROITypeUI)
        {
            box1.SetROITypeUI(ROITypeUI);
            box2.SetROITypeUI(ROITypeUI);
            box3.SetROITypeUI(ROITypeUI);
            box4.SetROITypeUI(ROITypeUI);
        }

        public void BeginDrag(FrameworkElement rectangleArea, MouseEventArgs e)
        {
           
        }
    }
}
