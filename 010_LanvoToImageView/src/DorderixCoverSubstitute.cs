/*
 * Sketches a new rectangle or circle region while the mouse drags on an image view, then turns the
 * sketch into a region parameter. InitSubstitute creates an outline shape, subscribes to the
 * view's scale, mouse-move and mouse-up events, and adds the shape to the view. Each move updates
 * MousePoint and redraws the outline. The release converts the drag to image pixels and tears the
 * sketch down through DoFinishSubstitute. It then adds the parameter to RoiList if the drag was
 * large enough. All state is static, and a null Owner means no sketch is active.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace LanvoTo.ImageView
{
    /// <summary>
    /// The sketch of a new rectangle (press at one corner, release at the other) or circle
    /// (press at the centre, release on the rim). The release adds the ROI parameter to the
    /// view's RoiList: the one OnGetExtendROIParam gives for the type, else a new one.
    /// </summary>
    public static class DorderixCoverSubstitute
    {
        /// <summary>
        /// Null when no sketch is active; the mouse handlers check it first.
        /// </summary>
        private static DorderixImageView Owner;
        private static Shape substitute;
        private static RoiUIType type;
        private static Point MouseDownPoint;
        /// <summary>
        /// MouseDownPoint is the fixed corner or centre as passed in; MousePoint follows the mouse,
        /// clamped to SourceImage.
        /// </summary>
        private static Point MousePoint;

        public static void InitSubstitute(DorderixImageView view, Point mouseDownPoint, RoiUIType roiType)
        {
            Owner = view;
            type = roiType;
            MouseDownPoint = mouseDownPoint;
            // Both points start equal, so the shape has no size until the first move.
            MousePoint = mouseDownPoint;
            substitute = roiType == RoiUIType.Circle ? (Shape)new Ellipse() : new Rectangle();
            substitute.Stroke = DorderixROIBase.SubstituteBrush;
            // Keeps the outline one screen pixel wide at the current zoom.
            substitute.StrokeThickness = 1 / (Owner.ScaleTransform.ScaleX * Owner.ViewScale);
            // Not hit-testable, so the outline does not take the mouse events of the drawing.
            substitute.IsHitTestVisible = false;
            Show();
            // All three subscriptions are removed in DoFinishSubstitute.
            Owner.OnScaleChange += OnScaleChangeSubstitute;
            Owner.OnDrawRoi_MouseMoveChange += OnDrawROISubstitute_MouseMove;
            Owner.OnDrawRoi_MouseUpChange += OnDrawROISubstitute_MouseUp;
            Owner.AddROIChild(substitute);
        }

        private static void Show()
        {
            Vector span = MousePoint - MouseDownPoint;
            if (type == RoiUIType.Circle)
            {
                // The press point is the centre, and its distance to the mouse is the radius.
                double r = span.Length;
                substitute.Width = r * 2;
                substitute.Height = r * 2;
                Canvas.SetLeft(substitute, MouseDownPoint.X - r);
                Canvas.SetTop(substitute, MouseDownPoint.Y - r);
            }
            else
            {
                // Absolute sizes and the smaller coordinates let the drag go in any direction.
                // Example: a press at (50,50) and the mouse at (30,80) give left 30, top 50, width
                // 20 and height 30.
                substitute.Width = Math.Abs(span.X);
                substitute.Height = Math.Abs(span.Y);
                Canvas.SetLeft(substitute, Math.Min(MouseDownPoint.X, MousePoint.X));
                Canvas.SetTop(substitute, Math.Min(MouseDownPoint.Y, MousePoint.Y));
            }
        }

        private static void OnDrawROISubstitute_MouseMove(object sender, MouseEventArgs e)
        {
            if (Owner == null)
            {
                return;
            }
            Point p = e.GetPosition(Owner.SourceImage);
            // The sketch stays on the image.
            p.X = Math.Max(0, Math.Min(Owner.SourceImage.Width, p.X));
            p.Y = Math.Max(0, Math.Min(Owner.SourceImage.Height, p.Y));
            MousePoint = p;
            Show();
        }

        /// <summary>Adds the ROI when it is at least one pixel across, and ends the drawing.</summary>
        private static void OnDrawROISubstitute_MouseUp(object sender, MouseEventArgs e)
        {
            if (Owner == null)
            {
                return;
            }
            DorderixImageView view = Owner;
            double radio = view.Radio;
            // The drag in image pixels, the unit the parameters use.
            Vector span = (MousePoint - MouseDownPoint) / radio;
            // The sketch is taken down before any parameter is made, so every release ends the
            // drawing, even one too small to add.
            DoFinishSubstitute();
            RoiParameter roi = null;
            // A circle needs a radius of at least one pixel, and a rectangle at least one pixel in
            // each direction.
            if (type == RoiUIType.Circle && span.Length >= 1)
            {
                // DoGetExtendROIParam may supply a prepared parameter; when it gives nothing of
                // this type, a new one is made.
                DorderixCoverCircleRoiParameter circle = view.DoGetExtendROIParam(RoiUIType.Circle) as DorderixCoverCircleRoiParameter ?? new DorderixCoverCircleRoiParameter();
                circle.Radius = span.Length;
                // Example: a press at (21,41) with Radio 2 gives centre (10,20).
                circle.CenterPoint = new Point(MouseDownPoint.X / radio - 0.5, MouseDownPoint.Y / radio - 0.5);
                circle.Sign = true;
                roi = circle;
            }
            else if (type == RoiUIType.Rect && Math.Abs(span.X) >= 1 && Math.Abs(span.Y) >= 1)
            {
                DorderixCoverRoiParameter rect = view.DoGetExtendROIParam(RoiUIType.Rect) as DorderixCoverRoiParameter ?? new DorderixCoverRoiParameter();
                // Width and Height keep the centre; the corner is set after them.
                rect.Width = Math.Abs(span.X);
                rect.Height = Math.Abs(span.Y);
                // Example: a press at (50,50), a release at (30,80) and Radio 2 give span
                // (-10,15), so Width is 10, Height 15 and OriginPoint (14.5, 24.5).
                rect.OriginPoint = new Point(Math.Min(MouseDownPoint.X, MousePoint.X) / radio - 0.5, Math.Min(MouseDownPoint.Y, MousePoint.Y) / radio - 0.5);
                rect.Sign = true;
                roi = rect;
            }
            if (roi != null)
            {
                view.RoiList.Add(roi);
            }
        }

        /// <summary>Ends the sketch without adding an ROI.</summary>
        public static void DoFinishSubstitute()
        {
            if (Owner == null)
            {
                return;
            }
            DorderixImageView view = Owner;
            // Cleared before unsubscribing, so the mouse handlers return at once if they run
            // again.
            Owner = null;
            view.OnScaleChange -= OnScaleChangeSubstitute;
            view.OnDrawRoi_MouseMoveChange -= OnDrawROISubstitute_MouseMove;
            view.OnDrawRoi_MouseUpChange -= OnDrawROISubstitute_MouseUp;
            view.RemoveROIChild(substitute);
            substitute = null;
            // Also ends the view's drawing mode.
            view.IsDrawRoi = false;
        }

        private static void OnScaleChangeSubstitute(object sender, object Tag)
        {
            // ScaleX times a double Tag, or ScaleX alone; a non-positive scale, or no active
            // sketch, leaves the stroke unchanged.
            double scale = (sender as ScaleTransform).ScaleX * (Tag is double ? (double)Tag : 1);
            if (substitute != null && scale > 0)
            {
                substitute.StrokeThickness = 1 / scale;
            }
        }
    }
}
