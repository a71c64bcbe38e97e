/*
 * A small square handle that acts as a movable vertex of a DorderixPolygon or DorderixPath
 * container, or as a drag handle of a RectangleRoi. Its position is held twice. X and Y are the
 * canvas coordinates of the handle's center, and TX and TY are the same point converted through
 * the container's owner Radio and its OriginPoint. Changing either pair recomputes the other and
 * writes the vertex into the container's Points at Index. The inner view uses the width captured
 * on Loaded, divided by the zoom, so the handle keeps a constant screen size.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;
using VMControls.RenderInterface;

namespace LanvoTo.ImageView
{
    /// <summary>
    /// SquareArea.xaml 的交互逻辑
    /// </summary>
    public partial class SquareArea : UserControl, IArea, INotifyPropertyChanged
    {
        public static readonly DependencyProperty SquareGeometryProperty = DependencyProperty.Register("SquareGeometry", typeof(Geometry), typeof(SquareArea), new PropertyMetadata());
        public Geometry SquareGeometry
        {
            get => (Geometry)GetValue(SquareGeometryProperty);
            set => SetValue(SquareGeometryProperty, value);
        }
        /// <summary>
        /// Static initializers run in textual order, so this default is computed through OriBrush
        /// before the _OriBrush initializer below runs. That initializer then resets the cache to
        /// null, so later reads of OriBrush load the dictionary again.
        /// </summary>
        public static readonly DependencyProperty SquareBordbrushProperty = DependencyProperty.Register("SquareBordbrush", typeof(SolidColorBrush), typeof(SquareArea), new PropertyMetadata(OriBrush));
        private static SolidColorBrush _OriBrush = null;
        public static SolidColorBrush OriBrush
        {
            get
            {
                // Any failure while loading the dictionary is swallowed. If no brush is found, Red
                // is returned without being cached, so each later read tries the load again.
                if (_OriBrush == null)
                {
                    try
                    {
                        var uri = new Uri("/VM.PcUI;component/ImageView/ROIDictionary.xaml", UriKind.Relative);
                        if (uri != null)
                        {
                            ResourceDictionary ResourceSkin = Application.LoadComponent(uri) as ResourceDictionary;
                            if (ResourceSkin != null)
                            {
                                _OriBrush = ResourceSkin["RectangleAreaColor"] as SolidColorBrush;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                if (_OriBrush != null) return _OriBrush;
                return Brushes.Red;
            }
        }

        public SolidColorBrush SquareBordbrush
        {
            get => (SolidColorBrush)GetValue(SquareBordbrushProperty);
            set => SetValue(SquareBordbrushProperty, value);
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// InitWidth is captured on Loaded and is 0 before that. A SetScaleUI call before Loaded
        /// therefore sizes the view to 0 by 0, and the Loaded handler then replaces that size.
        /// </summary>
        double InitWidth;
        double ScaleX = 1;
        public SquareArea()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty IsPressedProperty = DependencyProperty.Register("IsPressed", typeof(Boolean), typeof(SquareArea), new PropertyMetadata(false));
        public bool IsPressed
        {
            get => (bool)GetValue(IsPressedProperty);
            set => SetValue(IsPressedProperty, value);
        }
        public double OldRateX { get; set; }
        public double OldRateY { get; set; }

        public void OnScaleChange(object sender, object Tag)
        {
            double viewScale = 1;
            if (Tag is double)
            {
                viewScale = (double)Tag;
            }
            // The zoom is the transform's scale times a double Tag, or times 1 otherwise. A sender
            // that is not a ScaleTransform throws when ScaleX is read.
            ScaleX = (sender as ScaleTransform).ScaleX * viewScale;
            SetScaleUI();
        }

        private void SetScaleUI()
        {
            SetScaleUI(ScaleX);
        }
        /// <summary>
        /// The border and the view shrink as the zoom grows, and the height copies the width so the
        /// view stays square. InitWidth 10 at a scale of 2 gives a 5 by 5 view with a border of 1.
        /// </summary>
        public void SetScaleUI(double Scale)
        {
            ScaleX = Scale;
            cview.BorderThickness = new Thickness(2 / Scale);
            view.Width = InitWidth / Scale;
            view.Height = view.Width;
        }
        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof(double), typeof(SquareArea), new PropertyMetadata(0.0, new PropertyChangedCallback(OnAngleChanged)));
        public double Angle
        {
            get => (double)GetValue(AngleProperty);
            set => SetValue(AngleProperty, value);
        }
        private static void OnAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SquareArea).ChangeAngle();
        }
        /// <summary>
        /// The rotation center is taken from Width and Height at the moment Angle changes. A later
        /// resize does not update it until Angle changes again.
        /// </summary>
        private void ChangeAngle()
        {
            tlt.CenterX = Width / 2;
            tlt.CenterY = Height / 2;
            tlt.Angle = Angle;
        }

        public static readonly DependencyProperty BorderAngleProperty = DependencyProperty.Register("BorderAngle", typeof(double), typeof(SquareArea), new PropertyMetadata(0.0, new PropertyChangedCallback(OnBorderAngleChanged)));
        public double BorderAngle
        {
            get => (double)GetValue(BorderAngleProperty);
            set => SetValue(BorderAngleProperty, value);
        }
        private static void OnBorderAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SquareArea).ChangeBorderAngle();
        }

        /// <summary>
        /// This uses cview's actual size, which is 0 before layout, so the SizeChanged handler
        /// below recomputes the center once cview has been measured.
        /// </summary>
        private void ChangeBorderAngle()
        {
            blt.CenterX = cview.ActualWidth / 2;
            blt.CenterY = cview.ActualHeight / 2;
            blt.Angle = BorderAngle;
        }

        private void cview_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ChangeBorderAngle();
        }

        public static readonly DependencyProperty TXProperty = DependencyProperty.Register("TX", typeof(float), typeof(SquareArea), new PropertyMetadata(float.MinValue, new PropertyChangedCallback(OnTXChanged)));
        public float TX
        {
            get => (float)GetValue(TXProperty);
            set => SetValue(TXProperty, value);
        }
        private static void OnTXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SquareArea).ChangeTX();

        }
        /// <summary>
        /// Converts TX back to a canvas X. With Radio 2 and OriginPoint.X 10, TX 20 gives X = (20 +
        /// 0.5) * 2 - 10 = 31. Setting X runs ChangeX, which recomputes TX from X. Dependency
        /// properties skip the callback when a value comes back unchanged, which ends the round
        /// trip.
        /// </summary>
        private void ChangeTX()
        {
            if (Container is DorderixPolygon)
            {
                var container = Container as DorderixPolygon;
                this.X = (TX + 0.5) * container.owner.Radio - container.OriginPoint.X;
                // Index must address an existing point in the collection. The vertex is written
                // after X is updated, so it carries the new X and the current Y.
                container.polygon.Points[this.Index] = new Point(this.X, this.Y);
            }
            if (Container is DorderixPath)
            {
                var container = Container as DorderixPath;
                this.X = (TX + 0.5) * container.owner.Radio - container.OriginPoint.X;
                container.Path.Points[this.Index] = new Point(this.X, this.Y);
            }
        }
        public static readonly DependencyProperty TYProperty = DependencyProperty.Register("TY", typeof(float), typeof(SquareArea), new PropertyMetadata(float.MinValue, new PropertyChangedCallback(OnTYChanged)));
        public float TY
        {
            get => (float)GetValue(TYProperty);
            set => SetValue(TYProperty, value);
        }
        private static void OnTYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SquareArea).ChangeTY();
        }
        private void ChangeTY()
        {
            if (Container is DorderixPolygon)
            {
                var container = Container as DorderixPolygon;
                // This is the same conversion on the vertical axis, using OriginPoint.Y.
                this.Y = (TY + 0.5) * container.owner.Radio - container.OriginPoint.Y;
                container.polygon.Points[this.Index] = new Point(this.X, this.Y);
            }
            if (Container is DorderixPath)
            {
                var container = Container as DorderixPath;
                this.Y = (TY + 0.5) * container.owner.Radio - container.OriginPoint.Y;
                container.Path.Points[this.Index] = new Point(this.X, this.Y);
            }
        }

        public static readonly DependencyProperty XProperty = DependencyProperty.Register("X", typeof(double), typeof(SquareArea), new PropertyMetadata(double.MinValue, new PropertyChangedCallback(OnXChanged)));
        public double X
        {
            get => (double)GetValue(XProperty);
            set => SetValue(XProperty, value);
        }
        private static void OnXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SquareArea).ChangeX();
        }
        /// <summary>
        /// Left is set to the center minus half the width, and then TX is derived. X 31 with
        /// OriginPoint.X 10 and Radio 2 gives (31 + 10) / 2 - 0.5 = 20. The float cast rounds TX,
        /// so when TX changes, X is set again from the rounded value.
        /// </summary>
        private void ChangeX()
        {
            var tv = this.X - this.Width / 2;
            if (!double.IsInfinity(tv))
            {
                this.SetValue(Canvas.LeftProperty, tv);
            }
            if (Container is DorderixPolygon)
            {
                var container = Container as DorderixPolygon;
                TX = (float)((this.X + container.OriginPoint.X) / container.owner.Radio - 0.5);
            }
            if (Container is DorderixPath)
            {
                var container = Container as DorderixPath;
                TX = (float)((this.X + container.OriginPoint.X) / container.owner.Radio - 0.5);
            }

        }
        public static readonly DependencyProperty YProperty = DependencyProperty.Register("Y", typeof(double), typeof(SquareArea), new PropertyMetadata(double.MinValue, new PropertyChangedCallback(OnYChanged)));
        public double Y
        {
            get => (double)GetValue(YProperty);
            set => SetValue(YProperty, value);
        }
        private static void OnYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SquareArea).ChangeY();
        }
        /// <summary>
        /// This mirrors ChangeX on the vertical axis and derives TY from Y and OriginPoint.Y.
        /// </summary>
        private void ChangeY()
        {
            var tv = this.Y - this.Height / 2;
            if (!double.IsInfinity(tv))
            {
                this.SetValue(Canvas.TopProperty, tv);
            }
            if (Container is DorderixPolygon)
            {
                var container = Container as DorderixPolygon;
                TY = (float)((this.Y + container.OriginPoint.Y) / container.owner.Radio - 0.5);
            }
            if (Container is DorderixPath)
            {
                var container = Container as DorderixPath;
                TY = (float)((this.Y + container.OriginPoint.Y) / container.owner.Radio - 0.5);
            }

        }

        /// <summary>
        /// The default is a boxed false rather than null, so the callback first runs when a
        /// different value is set.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(SquareArea), new PropertyMetadata(false, new PropertyChangedCallback(OnSelectedItemChanged)));
        public object SelectedItem
        {
            get
            {
                return GetValue(SelectedItemProperty);
            }
            set => SetValue(SelectedItemProperty, value);
        }
        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SquareArea).ChangeSelectedItem();
        }
        private void ChangeSelectedItem()
        {
            // Both sides are typed object, so this is a reference comparison. Opacity 0 hides the
            // handle, but WPF still hit-tests it, so a hidden handle still receives mouse down.
            if (SelectedItem == this.DataContext)
            {
                Opacity = 1.0;
            }
            else
            {
                Opacity = 0.0;
            }
        }

        public static readonly DependencyProperty SelectedEnableProperty = DependencyProperty.Register("SelectedEnable", typeof(bool), typeof(SquareArea), new PropertyMetadata(false));
        public bool SelectedEnable
        {
            get => (bool)GetValue(SelectedEnableProperty);
            set => SetValue(SelectedEnableProperty, value);
        }
        public int Index
        {
            get;
            set;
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

        /// <summary>
        /// A RectangleRoi drag starts only with the left button. CurPoint here is the raw position
        /// within this control, with no margin offset. Selection depends on neither the container
        /// nor the button, so any press selects when SelectedEnable is set. IsPressed is set true
        /// here and never reset by this class.
        /// </summary>
        private void view_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Container is RectangleRoi && e.LeftButton == MouseButtonState.Pressed)
            {
                IsPressed = true;
                CurPoint = e.GetPosition(this);
                (Container as RectangleRoi).BeginDrag(this, e);
            }
            if (SelectedEnable)
            {
                this.SelectedItem = this.DataContext;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // This stores the width that SetScaleUI later divides by the zoom.
            InitWidth = this.Width;
            // The view width is filled only if it is still 0, while the height below is always
            // recomputed. Width 10 at ScaleX 2 gives 5.
            if (view.Width == 0)
            {
                if (double.IsInfinity(this.Width / ScaleX)) view.Width = this.Width; else view.Width = this.Width / ScaleX;
            }

            if (double.IsInfinity(this.Height / ScaleX)) view.Height = this.Height; else view.Height = this.Height / ScaleX;
        }
    }
}
