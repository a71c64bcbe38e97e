/*
 * Draws and edits a rotated rectangle region on an image canvas. Place turns the bound pixel
 * values TOriginPoint, TWidth, THeight and TAngle into the canvas-unit fields centre, width,
 * height and angleNow, and Show applies those fields to the control's size, canvas position and
 * rotation. BeginDrag records those fields and the press point. MouseMove rebuilds the fields from
 * that record on each move. The release converts them back to pixels, writes the properties and
 * raises OnTheSizeChange. Init subscribes the control and its handles to the owner's zoom changes
 * when an owner is set, and DeInit, also run by Dispose, removes those subscriptions.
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
    /// A rotated rectangle ROI (DorderixCoverRoiParameter, and each box of DorderixQuadraCover).
    /// TOriginPoint is its unrotated top-left corner in image pixels, TWidth and THeight its size
    /// in pixels, TAngle its turn in degrees about its centre. It is moved by its body or centre
    /// handle, sized by its edge and corner handles (the opposite side stays), turned by the handle
    /// above it; the parameter gets the new values when the mouse is released.
    /// </summary>
    public partial class DorderixCover : DorderixROIBase, RectangleRoi, IDisposable
    {
        public delegate void SizeChange(object Param);

        /// <summary>Raised with the DataContext after an edit by mouse.</summary>
        public SizeChange OnTheSizeChange;

        /// <summary>
        /// Each of the four geometry properties defaults to zero and reports its changes to
        /// OnGeometryChanged.
        /// </summary>
        public static readonly DependencyProperty TOriginPointProperty =
            DependencyProperty.Register("TOriginPoint", typeof(Point), typeof(DorderixCover), new PropertyMetadata(new Point(0, 0), OnGeometryChanged));
        public static readonly DependencyProperty TWidthProperty =
            DependencyProperty.Register("TWidth", typeof(double), typeof(DorderixCover), new PropertyMetadata(0.0, OnGeometryChanged));
        public static readonly DependencyProperty THeightProperty =
            DependencyProperty.Register("THeight", typeof(double), typeof(DorderixCover), new PropertyMetadata(0.0, OnGeometryChanged));
        public static readonly DependencyProperty TAngleProperty =
            DependencyProperty.Register("TAngle", typeof(double), typeof(DorderixCover), new PropertyMetadata(0.0, OnGeometryChanged));
        /// <summary>Whether the angle handle is offered.</summary>
        public static readonly DependencyProperty IsAngleVisProperty =
            DependencyProperty.Register("IsAngleVis", typeof(bool), typeof(DorderixCover), new PropertyMetadata(true, OnIsAngleVisChanged));

        public Point TOriginPoint { get { return (Point)GetValue(TOriginPointProperty); } set { SetValue(TOriginPointProperty, value); } }
        public double TWidth { get { return (double)GetValue(TWidthProperty); } set { SetValue(TWidthProperty, value); } }
        public double THeight { get { return (double)GetValue(THeightProperty); } set { SetValue(THeightProperty, value); } }
        public double TAngle { get { return (double)GetValue(TAngleProperty); } set { SetValue(TAngleProperty, value); } }
        public bool IsAngleVis { get { return (bool)GetValue(IsAngleVisProperty); } set { SetValue(IsAngleVisProperty, value); } }

        /// <summary>
        /// The ten handles in the order the constructor adds them, with the body handle move first
        /// and angle last; scale subscriptions and hover opacity walk this list.
        /// </summary>
        private readonly List<IArea> handles = new List<IArea>();
        /// <summary>
        /// Cached resource values, where zero means not yet looked up.
        /// </summary>
        private double _recWidth;
        private double _textSize;
        /// <summary>
        /// Screen pixels per canvas unit, the owner's ScaleX times its view scale; it stays 1 until
        /// the first OnScaleChange.
        /// </summary>
        private double scale = 1;
        // The shape as shown, in the canvas's units: centre, size and angle.
        private Point centre;
        private double width;
        private double height;
        private double angleNow;
        // The same at the press that started a drag, and the press point.
        private Point startCentre;
        private double startWidth;
        private double startHeight;
        private double startAngle;
        private Point startMouse;
        /// <summary>
        /// The pressed element's Name, or "move" for the body; MouseMove picks the kind of edit by
        /// it.
        /// </summary>
        private string curType = "";
        /// <summary>
        /// The pressed handle, if the drag began on one, so the release can clear its IsPressed.
        /// </summary>
        private IArea curControl;

        public DorderixCover()
        {
            InitializeComponent();
            // The handle fields come from the XAML, so they exist only after InitializeComponent.
            handles.AddRange(new IArea[] { move, top_left, top, top_right, left, right, bottom_left, bottom, bottom_right, angle });
            foreach (IArea handle in handles)
            {
                handle.Container = this;
                // A handle's own Loaded sizes its view from its scale; the sizes here win.
                (handle as FrameworkElement).Loaded += (s, e) => SizeHandles();
            }
            // Styles the sign view for the initial ROITypeUI; later changes arrive through
            // OnPropertyChanged.
            ApplyStyle();
        }

        public double recWidth
        {
            get
            {
                // FindResource throws when the key is missing; a resource value of zero would be
                // looked up again on every read.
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
            // Canvas units per image pixel; with no owner it is 1, so pixel and canvas units
            // coincide.
            get { return owner != null ? owner.Radio : 1; }
        }

        /// <summary>Follows the owner's scale and shows the bound values.</summary>
        public void Init()
        {
            // Each handle is subscribed and then called once with the current values, so it starts
            // at the right size instead of waiting for the next zoom.
            if (owner != null)
            {
                foreach (IArea handle in handles)
                {
                    owner.OnScaleChange += handle.OnScaleChange;
                    handle.OnScaleChange(owner.sfr, owner.ViewScale);
                }
                owner.OnScaleChange += OnScaleChange;
                OnScaleChange(owner.sfr, owner.ViewScale);
            }
            // Place runs even without an owner, and then uses Radio 1.
            Place();
        }

        public void DeInit()
        {
            // Removes the subscriptions Init added; with no owner there is nothing to remove.
            if (owner != null)
            {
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

        /// <summary>Keeps the border one screen pixel and the handles recWidth screen pixels at any zoom.</summary>
        public void OnScaleChange(object sender, object Tag)
        {
            // Example: ScaleX 2 and Tag 1.5 give scale 3, and a Tag that is not a double counts as
            // 1. The negated test also rejects NaN, so a zero or invalid scale keeps the old one.
            double newScale = (sender as ScaleTransform).ScaleX * (Tag is double ? (double)Tag : 1);
            if (!(newScale > 0))
            {
                return;
            }
            scale = newScale;
            // At scale 3 the border is 1/3 canvas unit, one screen pixel; the label shrinks the
            // same way.
            bd.BorderThickness = new Thickness(1 / scale);
            bottomText.FontSize = textSize / scale;
            SizeHandles();
        }

        private void SizeHandles()
        {
            // With recWidth 9 and scale 3, each handle is 3 canvas units, which is 9 screen
            // pixels.
            double size = recWidth / scale;
            foreach (IArea handle in handles)
            {
                RectangleArea area = handle as RectangleArea;
                // Only RectangleArea handles are sized; any other IArea keeps what the XAML sets.
                if (area == null)
                {
                    continue;
                }
                area.Width = size;
                area.Height = size;
                area.view.Width = size;
                area.view.Height = size;
                // A negative half-size margin on the aligned side centres the handle on that edge
                // or corner rather than inside it.
                double horizontal = area.HorizontalAlignment == HorizontalAlignment.Left ? -size / 2 : 0;
                double vertical = area.VerticalAlignment == VerticalAlignment.Top ? -size / 2 : 0;
                // The angle handle's top margin is three handle sizes upward, so it sits above the
                // top edge instead of on it.
                area.Margin = new Thickness(horizontal, area == angle ? -size * 3 : vertical,
                    area.HorizontalAlignment == HorizontalAlignment.Right ? -size / 2 : 0,
                    area.VerticalAlignment == VerticalAlignment.Bottom ? -size / 2 : 0);
            }
        }

        private static void OnGeometryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DorderixCover cover = (DorderixCover)d;
            // During a drag the fields follow the mouse. A bound change in that time is not shown,
            // and the release writes the dragged values over it.
            if (!cover.isDragging)
            {
                cover.Place();
            }
        }

        /// <summary>
        /// Collapsed, so the hidden angle handle takes no space and cannot be pressed.
        /// </summary>
        private static void OnIsAngleVisChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DorderixCover)d).angle.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>The bound values in the canvas's units: pixel x at (x + 0.5) * Radio.</summary>
        private void Place()
        {
            // Example: TOriginPoint (10,5), TWidth 40, THeight 20 and Radio 2 give width 80,
            // height 40 and centre (10.5*2+40, 5.5*2+20) = (61,31). Negative sizes become 0.
            double radio = Radio;
            width = Math.Max(0, TWidth * radio);
            height = Math.Max(0, THeight * radio);
            centre = new Point((TOriginPoint.X + 0.5) * radio + width / 2, (TOriginPoint.Y + 0.5) * radio + height / 2);
            angleNow = TAngle;
            Show();
        }

        private void Show()
        {
            // The control's box is the unrotated rectangle, and tlt turns it by angleNow about its
            // middle, so the canvas left and top belong to the unrotated corner.
            Width = width;
            Height = height;
            Canvas.SetLeft(this, centre.X - width / 2);
            Canvas.SetTop(this, centre.Y - height / 2);
            tlt.CenterX = width / 2;
            tlt.CenterY = height / 2;
            tlt.Angle = angleNow;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Only ROITypeUI changes the style; the geometry properties go through their own
            // callback.
            if (e.Property == ROITypeUIProperty)
            {
                ApplyStyle();
            }
        }

        private void ApplyStyle()
        {
            // The converter is called directly with the current ROITypeUI rather than through a
            // binding.
            SignView.Style = new DorderixCoverStyleConverter().Convert(ROITypeUI, typeof(Style), null, null) as Style;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Walks up the visual tree to the nearest Canvas and keeps it. When none is found,
            // parent stays null, and BeginDrag and MouseMove do nothing.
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
            // Handles show only while the mouse is over the control. Opacity 0 hides them, but
            // unlike Collapsed it does not by itself stop hit testing.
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

        /// <summary>A press on the body selects the ROI and moves it; a handle's press has already started its own drag.</summary>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // When DoDragROI reports true, the press is left to it, and nothing here selects or
            // drags.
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
            // Only a body press with no drag already running starts a move and is reported through
            // DoRoiClick.
            if (!isDragging)
            {
                BeginDrag(this, e);
                owner?.DoRoiClick(this, e);
            }
        }

        public void BeginDrag(FrameworkElement element, MouseEventArgs e)
        {
            // Without a parent canvas the drag has no coordinates, so it is not started.
            if (parent == null)
            {
                return;
            }
            // Cleared so that a press released without any move writes nothing back.
            IsParamChanged = false;
            isDragging = true;
            // A handle's Name is the kind of edit: "angle", or a side or corner such as "top_left"
            // that MouseMove splits with Contains.
            curType = element == this ? "move" : element.Name;
            curControl = element as IArea;
            // The press point and the shape at this moment are the base every MouseMove measures
            // from, so error does not build up over many moves.
            startMouse = e.GetPosition(parent);
            startCentre = centre;
            startWidth = width;
            startHeight = height;
            startAngle = angleNow;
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
            // One image pixel in canvas units, the smallest width or height a resize allows.
            double minSize = Radio;
            if (curType == "move")
            {
                // Example: a start centre of (61,31), a press at (70,30) and the mouse now at
                // (80,25) move the centre to (71,26).
                Point moved = startCentre + (mouse - startMouse);
                // The centre stays on the image.
                if (owner != null && owner.SourceImage.Width > 0)
                {
                    // The clamp applies only when the image has a width. The centre may reach the
                    // image's edges, so part of the shape can lie outside.
                    moved.X = Math.Max(0, Math.Min(owner.SourceImage.Width, moved.X));
                    moved.Y = Math.Max(0, Math.Min(owner.SourceImage.Height, moved.Y));
                }
                centre = moved;
            }
            else if (curType == "angle")
            {
                // Example: the mouse straight above the centre gives atan2 -90° and an angle of 0.
                // To the right gives 90, below gives 180, and to the left gives 270, folded to
                // -90. The result lies in (-180, 180], clockwise from upright.
                Vector toMouse = mouse - startCentre;
                double turned = Math.Atan2(toMouse.Y, toMouse.X) * 180 / Math.PI + 90;
                angleNow = turned > 180 ? turned - 360 : turned;
            }
            else
            {
                // The mouse in the rectangle's own axes, about its centre at the press: the
                // dragged sides follow it, the others stay.
                Point local = new RotateTransform(-startAngle).Transform((Point)(mouse - startCentre));
                // The sides relative to the centre. Example: startWidth 40, startHeight 20, angle
                // 0 and startCentre (100,100), dragging "right" to (130,100), give local (30,0), r
                // 30 and l still -20. The width becomes 50 and the centre (105,100), so the left
                // side stays at 80. Each side stops minSize short of its opposite, so the
                // rectangle never flips.
                double l = -startWidth / 2, r = startWidth / 2, t = -startHeight / 2, b = startHeight / 2;
                if (curType.Contains("left")) l = Math.Min(local.X, r - minSize);
                if (curType.Contains("right")) r = Math.Max(local.X, l + minSize);
                if (curType.Contains("top")) t = Math.Min(local.Y, b - minSize);
                if (curType.Contains("bottom")) b = Math.Max(local.Y, t + minSize);
                width = r - l;
                height = b - t;
                // The new middle of the sides, turned back by the start angle and added to the
                // start centre, gives the centre on the canvas.
                centre = startCentre + (Vector)new RotateTransform(startAngle).Transform(new Point((l + r) / 2, (t + b) / 2));
            }
            // Only the shown fields change while dragging; the properties are written on release.
            IsParamChanged = true;
            Show();
        }

        /// <summary>Hands the new rectangle to the parameter; other selected rectangles move and turn with it.</summary>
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
            // The old origin and angle are kept to work out how far this rectangle moved or
            // turned.
            Point oldOrigin = TOriginPoint;
            double oldAngle = TAngle;
            // The inverse of Place. Example: centre (61,31), width 80, height 40 and Radio 2 give
            // origin ((61-40)/2-0.5, (31-20)/2-0.5) = (10,5).
            Point origin = new Point((centre.X - width / 2) / radio - 0.5, (centre.Y - height / 2) / radio - 0.5);
            double newAngle = angleNow;
            TWidth = width / radio;
            THeight = height / radio;
            TOriginPoint = origin;
            TAngle = newAngle;
            // Other selected rectangles follow only moves and turns, by the same pixel offset or
            // angle difference; a resize stays with this one. Inside an ROIContainer nothing is
            // passed on.
            if (owner != null && !(ownerCanvas is ROIContainer))
            {
                if (curType == "move")
                {
                    owner.SelectionService.ChangeSelectedCoverRoiPosition(origin.X - oldOrigin.X, origin.Y - oldOrigin.Y, DataContext);
                }
                else if (curType == "angle")
                {
                    owner.SelectionService.ChangeSelectedCoverRoiAngle(newAngle - oldAngle, DataContext);
                }
            }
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
