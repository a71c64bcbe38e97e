/*
 * Draws and edits a ring, or a sector of a ring, on an image canvas. Place turns TCenterPoint,
 * TRadius and TMinRadius into the canvas-unit fields centre, outer and inner. Show sizes the
 * control to the square around the outer circle, positions the two radius handles and builds the
 * path geometry. BeginDrag records the centre and the press point, MouseMove changes the centre,
 * outer or inner, and the release writes them back in pixels and raises OnTheSizeChange. The start
 * and end angles are only drawn; no handle changes them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace LanvoTo.ImageView
{
    /// <summary>
    /// A circle ROI (DorderixCoverCircleRoiParameter): a ring of TRadius outside and TMinRadius
    /// inside (image pixels) about TCenterPoint, and when TStartAngle and TEndAngle differ only
    /// its sector from the start angle clockwise to the end angle (degrees). It is moved by its
    /// body or centre handle and sized by its outer and inner radius handles; the parameter gets
    /// the new values when the mouse is released.
    /// </summary>
    public partial class DorderixCoverCircle : DorderixROIBase, RectangleRoi, IDisposable
    {
        public delegate void SizeChange(object Param);

        /// <summary>Raised with the DataContext after an edit by mouse.</summary>
        public SizeChange OnTheSizeChange;

        /// <summary>
        /// Every geometry property reports to OnGeometryChanged, which re-places the ring unless a
        /// drag is running.
        /// </summary>
        public static readonly DependencyProperty TCenterPointProperty =
            DependencyProperty.Register("TCenterPoint", typeof(Point), typeof(DorderixCoverCircle), new PropertyMetadata(new Point(0, 0), OnGeometryChanged));
        public static readonly DependencyProperty TRadiusProperty =
            DependencyProperty.Register("TRadius", typeof(double), typeof(DorderixCoverCircle), new PropertyMetadata(0.0, OnGeometryChanged));
        public static readonly DependencyProperty TMinRadiusProperty =
            DependencyProperty.Register("TMinRadius", typeof(double), typeof(DorderixCoverCircle), new PropertyMetadata(0.0, OnGeometryChanged));
        public static readonly DependencyProperty TStartAngleProperty =
            DependencyProperty.Register("TStartAngle", typeof(double), typeof(DorderixCoverCircle), new PropertyMetadata(0.0, OnGeometryChanged));
        public static readonly DependencyProperty TEndAngleProperty =
            DependencyProperty.Register("TEndAngle", typeof(double), typeof(DorderixCoverCircle), new PropertyMetadata(0.0, OnGeometryChanged));

        public Point TCenterPoint { get { return (Point)GetValue(TCenterPointProperty); } set { SetValue(TCenterPointProperty, value); } }
        public double TRadius { get { return (double)GetValue(TRadiusProperty); } set { SetValue(TRadiusProperty, value); } }
        public double TMinRadius { get { return (double)GetValue(TMinRadiusProperty); } set { SetValue(TMinRadiusProperty, value); } }
        public double TStartAngle { get { return (double)GetValue(TStartAngleProperty); } set { SetValue(TStartAngleProperty, value); } }
        public double TEndAngle { get { return (double)GetValue(TEndAngleProperty); } set { SetValue(TEndAngleProperty, value); } }

        /// <summary>
        /// The centre handle move and the two radius handles; scale subscriptions and hover opacity
        /// walk this list.
        /// </summary>
        private readonly List<IArea> handles = new List<IArea>();
        private double _recWidth;
        private double _textSize;
        /// <summary>
        /// Screen pixels per canvas unit; it stays 1 until the first OnScaleChange.
        /// </summary>
        private double scale = 1;
        // The ring as shown, in the canvas's units, and at the press that started a drag.
        private Point centre;
        private double outer;
        private double inner;
        private Point startCentre;
        private Point startMouse;
        /// <summary>
        /// The pressed element's Name, or "move" for the body. MouseMove treats any name other than
        /// "radius" and "minRadius" as a move.
        /// </summary>
        private string curType = "";
        private IArea curControl;

        public DorderixCoverCircle()
        {
            InitializeComponent();
            // The handle fields come from the XAML and exist only after InitializeComponent.
            handles.AddRange(new IArea[] { move, radius, minRadius });
            foreach (IArea handle in handles)
            {
                handle.Container = this;
            }
            // A handle's own Loaded sizes its view from its scale; the sizes here win.
            radius.Loaded += (s, e) => Show();
            minRadius.Loaded += (s, e) => Show();
            // Styles circlePath for the initial ROITypeUI; later changes arrive through
            // OnPropertyChanged.
            ApplyStyle();
        }

        public double recWidth
        {
            get
            {
                // Cached after the first read, where zero means not yet looked up; FindResource
                // throws when the key is missing.
                if (_recWidth == 0)
                {
                    _recWidth = (double)FindResource("dwidth");
                }
                return _recWidth;
            }
        }

        public double textSize
        {
            get
            {
                if (_textSize == 0)
                {
                    _textSize = (double)FindResource("TextForeSize");
                }
                return _textSize;
            }
        }

        private double Radio
        {
            // Canvas units per image pixel, or 1 without an owner.
            get { return owner != null ? owner.Radio : 1; }
        }

        public void Init()
        {
            if (owner != null)
            {
                foreach (IArea handle in handles)
                {
                    // Each handle is subscribed and then called once with the current values, so
                    // it starts at the right size.
                    owner.OnScaleChange += handle.OnScaleChange;
                    handle.OnScaleChange(owner.sfr, owner.ViewScale);
                }
                owner.OnScaleChange += OnScaleChange;
                OnScaleChange(owner.sfr, owner.ViewScale);
            }
            // Runs even with no owner, and then uses Radio 1.
            Place();
        }

        public void DeInit()
        {
            if (owner != null)
            {
                // Removes the subscriptions Init added; with no owner there is nothing to remove.
                foreach (IArea handle in handles)
                {
                    owner.OnScaleChange -= handle.OnScaleChange;
                }
                owner.OnScaleChange -= OnScaleChange;
            }
        }

        public void Dispose()
        {
            DeInit();
        }

        public void OnScaleChange(object sender, object Tag)
        {
            // Example: ScaleX 2 with Tag 1.5 gives 3, and a Tag that is not a double counts as 1.
            // The negated test also rejects NaN and zero.
            double newScale = (sender as ScaleTransform).ScaleX * (Tag is double ? (double)Tag : 1);
            if (!(newScale > 0))
            {
                return;
            }
            scale = newScale;
            // At scale 3 the stroke is 1/3 canvas unit, one screen pixel; Show then resizes the
            // handles for the new scale.
            circlePath.StrokeThickness = 1 / scale;
            bottomText.FontSize = textSize / scale;
            Show();
        }

        private static void OnGeometryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DorderixCoverCircle circle = (DorderixCoverCircle)d;
            // A bound change during a drag is not shown, and the release writes the dragged values
            // over it.
            if (!circle.isDragging)
            {
                circle.Place();
            }
        }

        private void Place()
        {
            double radio = Radio;
            // Example: TCenterPoint (10,20), TRadius 15, TMinRadius 5 and Radio 2 give centre
            // (21,41), outer 30 and inner 10. Inner is kept between 0 and outer.
            centre = new Point((TCenterPoint.X + 0.5) * radio, (TCenterPoint.Y + 0.5) * radio);
            outer = Math.Max(0, TRadius * radio);
            inner = Math.Max(0, Math.Min(outer, TMinRadius * radio));
            Show();
        }

        /// <summary>Places the square about the centre and draws the ring, or its sector, in it.</summary>
        private void Show()
        {
            // The control is the square around the outer circle, so its middle point (outer,
            // outer) is the centre.
            Width = outer * 2;
            Height = outer * 2;
            Canvas.SetLeft(this, centre.X - outer);
            Canvas.SetTop(this, centre.Y - outer);
            // Handles stay recWidth screen pixels wide: recWidth 9 at scale 3 gives 3 canvas
            // units.
            double size = recWidth / scale;
            foreach (RectangleArea area in new[] { radius, minRadius })
            {
                area.Width = size;
                area.Height = size;
                area.view.Width = size;
                area.view.Height = size;
            }
            // The negative right margin lets the outer-radius handle reach half its size past the
            // control's right side.
            radius.Margin = new Thickness(0, 0, -size / 2, 0);
            // Measured from the control's left side: outer 30, inner 10 and handle size 4 give a
            // margin of 38. The handle then spans 38 to 42, with its middle 10 right of the
            // centre, on the inner rim.
            minRadius.Margin = new Thickness(outer + inner - size / 2, 0, 0, 0);
            // With outer 0 the ring has no size, and the inner handle is hidden.
            minRadius.Visibility = outer > 0 ? Visibility.Visible : Visibility.Collapsed;
            Point c = new Point(outer, outer);
            // The sweep from start to end, brought into [0, 360). Example: start 350 and end 10
            // give (-340 % 360 + 360) % 360 = 20. Equal angles, or a difference of 360, give 0 and
            // the whole ring.
            double range = ((TEndAngle - TStartAngle) % 360 + 360) % 360;
            if (range == 0)
            {
                // EvenOdd leaves the inner circle as a hole; with inner 0 only the outer disc is
                // drawn.
                GeometryGroup ring = new GeometryGroup { FillRule = FillRule.EvenOdd };
                ring.Children.Add(new EllipseGeometry(c, outer, outer));
                if (inner > 0)
                {
                    ring.Children.Add(new EllipseGeometry(c, inner, inner));
                }
                circlePath.Data = ring;
                return;
            }
            // Angles grow clockwise on screen (y down), as AngleRange counts them.
            bool large = range > 180;
            // Two arcs join the same end points, so the large-arc flag picks the one above 180°.
            // The figure runs clockwise along the outer rim, in along the end ray,
            // counterclockwise back along the inner rim, and closes along the start ray.
            PathFigure figure = new PathFigure { StartPoint = OnCircle(c, outer, TStartAngle), IsClosed = true };
            figure.Segments.Add(new ArcSegment(OnCircle(c, outer, TEndAngle), new Size(outer, outer), 0, large, SweepDirection.Clockwise, true));
            if (inner > 0)
            {
                figure.Segments.Add(new LineSegment(OnCircle(c, inner, TEndAngle), true));
                figure.Segments.Add(new ArcSegment(OnCircle(c, inner, TStartAngle), new Size(inner, inner), 0, large, SweepDirection.Counterclockwise, true));
            }
            else
            {
                // With no inner radius the outer arc closes through the centre, drawing a pie
                // slice.
                figure.Segments.Add(new LineSegment(c, true));
            }
            PathGeometry sector = new PathGeometry();
            sector.Figures.Add(figure);
            circlePath.Data = sector;
        }

        private static Point OnCircle(Point c, double r, double degrees)
        {
            // Zero degrees points right and 90 points down, because y grows downward. Example: c
            // (30,30), r 30 and 90° give (30,60).
            double a = degrees * Math.PI / 180;
            return new Point(c.X + r * Math.Cos(a), c.Y + r * Math.Sin(a));
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Only ROITypeUI changes the style.
            if (e.Property == ROITypeUIProperty)
            {
                ApplyStyle();
            }
        }

        private void ApplyStyle()
        {
            circlePath.Style = new DorderixCoverCircleStyleConverter().Convert(ROITypeUI, typeof(Style), null, null) as Style;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Keeps the nearest Canvas up the visual tree. With none found, parent stays null and
            // drags do not start.
            if (parent == null)
            {
                DependencyObject d = VisualTreeHelper.GetParent(this);
                while (d != null && !(d is Canvas))
                {
                    d = VisualTreeHelper.GetParent(d);
                }
                parent = d as Canvas;
            }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // Handles show only while the mouse is over the circle. Opacity 0 hides them but does
            // not by itself stop hit testing.
            foreach (IArea handle in handles)
            {
                (handle as UIElement).Opacity = 1;
            }
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            foreach (IArea handle in handles)
            {
                (handle as UIElement).Opacity = 0;
            }
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // When DoDragROI reports true, the press is left to it.
            if (DoDragROI(e))
            {
                return;
            }
            // Selection goes to the ROIContainer's service when the control sits in one, and to
            // the owner's otherwise.
            if (ownerCanvas is ROIContainer)
            {
                ((ROIContainer)ownerCanvas).SelectionService.RoiSelected(DataContext);
            }
            else if (owner != null)
            {
                owner.SelectionService.RoiSelected(DataContext);
            }
            Focus();
            // Only a body press with no drag already running starts a move and reaches DoRoiClick.
            if (!isDragging)
            {
                BeginDrag(this, e);
                owner?.DoRoiClick(this, e);
            }
        }

        public void BeginDrag(FrameworkElement element, MouseEventArgs e)
        {
            if (parent == null)
            {
                return;
            }
            // Cleared so that a click without movement writes nothing back.
            IsParamChanged = false;
            isDragging = true;
            curType = element == this ? "move" : element.Name;
            curControl = element as IArea;
            startMouse = e.GetPosition(parent);
            // Only the centre is recorded. Radius drags use the mouse's distance from the centre,
            // and moves use the offset from startMouse.
            startCentre = centre;
            // Capture keeps moves and the release coming here when the pointer leaves the control.
            CaptureMouse();
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (!isDragging || parent == null)
            {
                return;
            }
            Point mouse = e.GetPosition(parent);
            // Measured from the current centre, which a radius drag does not move.
            double distance = (mouse - centre).Length;
            if (curType == "radius")
            {
                // The outer radius cannot drop below the inner one, nor the inner rise above the
                // outer: with inner 10, a drag of the outer handle to distance 6 leaves outer at
                // 10.
                outer = Math.Max(distance, inner);
            }
            else if (curType == "minRadius")
            {
                inner = Math.Min(distance, outer);
            }
            else
            {
                // Example: a start centre of (21,41), a press at (40,41) and the mouse at (50,45)
                // give a centre of (31,45).
                Point moved = startCentre + (mouse - startMouse);
                // The centre stays on the image.
                if (owner != null && owner.SourceImage.Width > 0)
                {
                    // Applied only when the image has a width. The centre may reach the image's
                    // edge, so part of the ring can lie outside.
                    moved.X = Math.Max(0, Math.Min(owner.SourceImage.Width, moved.X));
                    moved.Y = Math.Max(0, Math.Min(owner.SourceImage.Height, moved.Y));
                }
                centre = moved;
            }
            // The properties stay untouched until the release.
            IsParamChanged = true;
            Show();
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!isDragging)
            {
                return;
            }
            isDragging = false;
            if (curControl != null)
            {
                // Clears the pressed state of the handle that began the drag.
                curControl.IsPressed = false;
                curControl = null;
            }
            ReleaseMouseCapture();
            // A click with no movement ends here without writing anything or raising
            // OnTheSizeChange.
            if (!IsParamChanged)
            {
                return;
            }
            double radio = Radio;
            // The inverse of Place: centre (21,41) with Radio 2 gives (10,20).
            Point newCentre = new Point(centre.X / radio - 0.5, centre.Y / radio - 0.5);
            // All three values are read into locals before the first write. Each write re-runs
            // Place, because isDragging is already false, and Place rebuilds centre, outer and
            // inner from the properties.
            double newOuter = outer / radio, newInner = inner / radio;
            // The parameter lowers its inner radius when the outer one drops below it.
            TRadius = newOuter;
            TMinRadius = newInner;
            TCenterPoint = newCentre;
            DoCallBack();
        }

        public void DoCallBack()
        {
            // Public, so callers can raise the same notification after setting the values
            // themselves.
            OnTheSizeChange?.Invoke(DataContext);
        }
    }
}
