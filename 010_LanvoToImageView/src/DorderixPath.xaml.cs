/*
 * Draws a polyline through the points of PathPoints and places one draggable SquareArea handle per
 * point in WokeView. Replacing PathPoints, or adding to or removing from it, rebuilds every handle
 * through Redraw, which draws nothing until owner is set. Init hooks the owner's zoom so the line
 * keeps one screen pixel wide, and DeInit and Dispose undo those subscriptions. A drag starts when
 * a handle calls BeginDrag, follows the mouse under capture, and on release raises
 * OnTheSizeChange, but only if the handle moved.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace LanvoTo.ImageView
{
    /// <summary>
    /// A polyline ROI (DorderixPolylineRoiParameter): one SquareArea per point of PathPoints,
    /// bound to the point's X and Y (image pixels), which moves its point when dragged; pressing a
    /// vertex makes its point the SelectItem, and only the selected vertex shows its handle.
    /// </summary>
    public partial class DorderixPath : DorderixROIBase, RectangleRoi, IDisposable
    {
        public delegate void SizeChange(object Param);

        /// <summary>Raised with the DataContext after a vertex was dragged.</summary>
        public SizeChange OnTheSizeChange;

        /// <summary>
        /// The change callback moves the collection subscription from the old collection to the new
        /// one and rebuilds the handles.
        /// </summary>
        public static readonly DependencyProperty PathPointsProperty =
            DependencyProperty.Register("PathPoints", typeof(ObservableCollection<PolygonPoint>), typeof(DorderixPath), new PropertyMetadata(null, OnPathPointsChanged));
        public static readonly DependencyProperty SelectItemProperty =
            DependencyProperty.Register("SelectItem", typeof(PolygonPoint), typeof(DorderixPath), new PropertyMetadata(null));

        public ObservableCollection<PolygonPoint> PathPoints { get { return (ObservableCollection<PolygonPoint>)GetValue(PathPointsProperty); } set { SetValue(PathPointsProperty, value); } }
        public PolygonPoint SelectItem { get { return (PolygonPoint)GetValue(SelectItemProperty); } set { SetValue(SelectItemProperty, value); } }

        /// <summary>
        /// Handles now in WokeView, kept so Redraw and DeInit can remove them and drop their zoom
        /// subscriptions.
        /// </summary>
        private readonly List<SquareArea> squareAreas = new List<SquareArea>();
        private double _recWidth;
        private SquareArea curArea;

        public DorderixPath()
        {
            InitializeComponent();
        }

        public double recWidth
        {
            get
            {
                // Zero means the "dwidth" resource has not been read yet, so a resource whose
                // value is 0 is looked up on every read.
                if (_recWidth == 0)
                {
                    _recWidth = (double)FindResource("dwidth");
                }
                return _recWidth;
            }
        }

        /// <summary>The points are drawn in the owner canvas's own units, from its corner.</summary>
        public Point OriginPoint
        {
            get { return new Point(0, 0); }
        }

        public void Init()
        {
            if (owner != null)
            {
                owner.OnScaleChange += OnScaleChange;
                // Applying the current zoom at once sets the stroke thickness without waiting for
                // the next zoom change.
                OnScaleChange(owner.sfr, owner.ViewScale);
            }
        }

        public void DeInit()
        {
            if (owner != null)
            {
                owner.OnScaleChange -= OnScaleChange;
                // Redraw subscribed each handle to the zoom event, so each one is unsubscribed
                // here as well.
                foreach (SquareArea area in squareAreas)
                {
                    owner.OnScaleChange -= area.OnScaleChange;
                }
            }
        }

        public void Dispose()
        {
            DeInit();
            if (PathPoints != null)
            {
                // After this, changes to the collection no longer rebuild this control.
                CollectionChangedEventManager.RemoveHandler(PathPoints, PathPoints_CollectionChanged);
            }
        }

        public void OnScaleChange(object sender, object Tag)
        {
            // A Tag that is not a double counts as 1; for example, ScaleX 2 and Tag 1.5 give 3, so
            // the stroke becomes 1/3 of a canvas unit.
            double scale = (sender as ScaleTransform).ScaleX * (Tag is double ? (double)Tag : 1);
            // A zero or negative scale leaves the thickness unchanged and avoids dividing by zero.
            if (scale > 0)
            {
                Path.StrokeThickness = 1 / scale;
            }
        }

        private static void OnPathPointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DorderixPath path = (DorderixPath)d;
            // Setting PathPoints to null only unhooks the old collection, and Redraw then clears
            // the line and the handles.
            if (e.OldValue is ObservableCollection<PolygonPoint> oldPoints)
            {
                CollectionChangedEventManager.RemoveHandler(oldPoints, path.PathPoints_CollectionChanged);
            }
            if (e.NewValue is ObservableCollection<PolygonPoint> newPoints)
            {
                CollectionChangedEventManager.AddHandler(newPoints, path.PathPoints_CollectionChanged);
            }
            path.Redraw();
        }

        private void PathPoints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Redraw();
        }

        /// <summary>One polyline point and one handle per point; the handles' bindings place both.</summary>
        private void Redraw()
        {
            // The old handles must leave both the view and the zoom event, or they would still
            // react to zoom after the rebuild.
            foreach (SquareArea area in squareAreas)
            {
                WokeView.Children.Remove(area);
                if (owner != null)
                {
                    owner.OnScaleChange -= area.OnScaleChange;
                }
            }
            squareAreas.Clear();
            Path.Points.Clear();
            if (owner == null || PathPoints == null)
            {
                return;
            }
            foreach (PolygonPoint point in PathPoints)
            {
                // Each vertex sits at the centre of its pixel scaled by owner.Radio; for example,
                // X 10 with Radio 2 gives 21.
                Path.Points.Add(new Point((point.X + 0.5) * owner.Radio, (point.Y + 0.5) * owner.Radio));
                SquareArea area = new SquareArea
                {
                    Width = recWidth,
                    Height = recWidth,
                    Container = this,
                    Index = Path.Points.Count - 1,
                    DataContext = point,
                    SelectedEnable = true,
                };
                // Two-way bindings write a dragged handle's position back to its PolygonPoint.
                area.SetBinding(SquareArea.TXProperty, new Binding("X") { Mode = BindingMode.TwoWay });
                area.SetBinding(SquareArea.TYProperty, new Binding("Y") { Mode = BindingMode.TwoWay });
                // All handles share this control's SelectItem, so selecting one vertex deselects
                // the others.
                area.SetBinding(SquareArea.SelectedItemProperty, new Binding("SelectItem") { Source = this, Mode = BindingMode.TwoWay });
                owner.OnScaleChange += area.OnScaleChange;
                // A new handle takes the current zoom at once, because it missed the earlier zoom
                // events.
                area.SetScaleUI(owner.sfr.ScaleX * owner.viewScal);
                WokeView.Children.Add(area);
                squareAreas.Add(area);
            }
        }

        public void BeginDrag(FrameworkElement element, MouseEventArgs e)
        {
            // Only a press on a SquareArea starts a drag; any other element is ignored.
            curArea = element as SquareArea;
            if (curArea == null)
            {
                return;
            }
            // The flag is cleared so that a press and release without a move raises no callback.
            IsParamChanged = false;
            isDragging = true;
            // Capture keeps the move and release events coming when the mouse leaves the control.
            CaptureMouse();
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A control inside an ROIContainer selects through that container's service, and any
            // other control selects through owner's.
            if (ownerCanvas is ROIContainer)
            {
                ((ROIContainer)ownerCanvas).SelectionService.RoiSelected(DataContext);
            }
            else if (owner != null)
            {
                owner.SelectionService.RoiSelected(DataContext);
            }
            Focus();
            owner?.DoRoiClick(this, e);
        }

        /// <summary>The dragged handle follows the mouse; it writes its point back through its bindings.</summary>
        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (!isDragging || curArea == null)
            {
                return;
            }
            Point mouse = e.GetPosition(WokeView);
            // The grab offset is kept: with mouse X 100, CurPoint.X 3 and Width 8, X becomes 101.
            curArea.X = mouse.X - curArea.CurPoint.X + curArea.Width / 2;
            curArea.Y = mouse.Y - curArea.CurPoint.Y + curArea.Height / 2;
            IsParamChanged = true;
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!isDragging)
            {
                return;
            }
            isDragging = false;
            curArea.IsPressed = false;
            curArea = null;
            ReleaseMouseCapture();
            // OnTheSizeChange fires only when at least one move happened during this drag.
            if (IsParamChanged)
            {
                DoCallBack();
            }
        }

        public void DoCallBack()
        {
            OnTheSizeChange?.Invoke(DataContext);
        }
    }
}
