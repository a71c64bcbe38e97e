/*
 * Implements a WPF control for a polygon region of interest drawn over a DorderixImageView, in two
 * parts that share no instance state. The static part draws a new polygon: InitSubstitute attaches
 * four owner events and seeds the shared `substitute` preview polygon, mouse moves drag its
 * trailing point, single clicks fix vertices, a right button release removes one, and a double
 * click turns the fixed vertices into a DorderixPolygonRoiParameter in `Owner.RoiList` before
 * DoFinishSubstitute detaches everything. The instance part shows an existing polygon from the
 * PolygonPoints dependency property, with one SquareArea handle per vertex plus move, side, corner
 * and rotation handles. Drags run through the parent Canvas's MouseMove, are kept inside that
 * Canvas, and on button release are written back to TWidth, THeight, TAngle and the bound data,
 * after which OnTheSizeChange fires. Display and image coordinates are related by display = (image
 * + 0.5) * Radio.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Apps.Localization;
using Apps.Log;
using VMControls.RenderInterface;

namespace LanvoTo.ImageView
{
    public partial class DorderixPolygon : DorderixROIBase, RectangleRoi, IDisposable
    {
        /// <summary>
        /// Signature of OnTheSizeChange, which DoCallBack invokes with this control's DataContext
        /// after a drag that changed the polygon's points.
        /// </summary>
        public delegate void SizeChange(object Param);
        /// <summary>
        /// One preview polygon shared by every instance, so only one drawing can be in progress at
        /// a time. Its last point follows the mouse and all earlier points are fixed vertices.
        /// </summary>
        public static Polygon substitute = new Polygon();
        public static double EdgeWidth = 30;
        /// <summary>
        /// 当期的点数
        /// </summary>
        private static int PointNum = 0;
        /// <summary>
        /// Vertex cap for drawing, replaced by Owner.MaxPolygonPointNum in InitSubstitute. Because
        /// the preview holds one extra trailing point, the click handlers compare the preview's
        /// count against this value plus 1, 2 or 3.
        /// </summary>
        public static int maxPolygonPointNum = 1000;
        /// <summary>
        /// System double-click interval in milliseconds, read in InitSubstitute. Each single click
        /// waits this long on a worker thread before its point-limit check runs.
        /// </summary>
        public static int doubleClickTime = 0;
        /// <summary>
        /// Win32 call that returns the user's double-click interval in milliseconds.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int GetDoubleClickTime();
        /// <summary>
        /// Set by the double-click branch. The delayed check for a single click returns early when
        /// it sees this set, so the two clicks of a double click are not also handled as a separate
        /// single click.
        /// </summary>
        private static bool IsDoubleClick = false;
        /// <summary>
        /// Token replaced on every single click. A waiting worker thread compares the token it read
        /// against the current one and gives up if a newer click has replaced it, so only the
        /// latest click's delayed check reaches the UI thread.
        /// </summary>
        private static object obj = new object();
        /// <summary>
        /// 释放当前ROI
        /// </summary>
        public void Dispose()
        {
            // Detaches the handles and this control from the owner's scale event before the parent
            // Canvas and vertex handle subscriptions are removed.
            DeInit();
            if (parent != null)
            {  
                // Undoes the subscription added in UserControl_Loaded, which routes every drag of
                // this control.
                parent.MouseMove -= zparent_MouseMove;
            }
            // Vertex handles subscribe to OnScaleChange one by one in PointsDataDraw. DeInit only
            // covers childControlList, so these handles need their own removal here.
            if (squareAreas != null)
            {
                if (owner != null)
                {
                    foreach (SquareArea control in squareAreas)
                    {
                        owner.OnScaleChange -= control.OnScaleChange;
                    }
                }
            }
            // Closes any open context menu so it does not stay on screen after the control is
            // released.
            if (this.polygon.ContextMenu != null)
            {
                this.polygon.ContextMenu.IsOpen = false;
            }
        }
        //Static fields
        public static DorderixImageView Owner { get; set; }
        /// <summary>
        /// Canvas point where drawing began. InitSubstitute stores it and seeds the preview with
        /// two copies of it.
        /// </summary>
        private static Point MouseDownPoint { get; set; }
        /// <summary>
        /// Cleared by InitSubstitute and set by the first drawing mouse move. A double click
        /// creates an ROI only when this is set, so clicking without moving never yields a polygon.
        /// </summary>
        private static bool IsMoved { get; set; }
        #region 静态方法
        /// <summary>
        /// Registers PolygonPoints with OnPolygonPointsChanged, which rebuilds the shape and its
        /// handles whenever a new collection is assigned.
        /// </summary>
        public static readonly DependencyProperty PolygonPointsProperty =
            DependencyProperty.Register("PolygonPoints", typeof(ObservableCollection<PolygonPoint>), typeof(DorderixPolygon), new PropertyMetadata(null, OnPolygonPointsChanged));
        /// <summary>
        /// Handle band width, loaded once from the "dwidth" resource. The control's Width and
        /// Height are the polygon's span plus this band on each side, which is where the many
        /// "recWidth * 2" terms come from. A cached 0 is treated as not loaded, so the resource is
        /// looked up again.
        /// </summary>
        public double recWidth
        {
            get
            {
                if (_recWidth == 0)
                {
                    _recWidth = (double)this.FindResource("dwidth");
                }
                return _recWidth;
            }
        }
        /// <summary>
        /// Rotation handle width from the "angleWidth" resource, cached with the same
        /// zero-means-unloaded rule.
        /// </summary>
        public double angleWidth
        {

            get
            {
                if (_angleWidth == 0)
                {
                    _angleWidth = (double)this.FindResource("angleWidth");
                }
                return _angleWidth;

            }
        }
        /// <summary>
        /// Rotation handle height from the "angleHeight" resource, cached like angleWidth.
        /// </summary>
        public double angleHeight
        {

            get
            {
                if (_angleHeight == 0)
                {
                    _angleHeight = (double)this.FindResource("angleHeight");
                }
                return _angleHeight;

            }
        }
        /// <summary>
        /// Base font size of the caption text from "TextForeSize". OnScaleChange divides this value
        /// by the current zoom.
        /// </summary>
        public double textSize
        {
            get
            {
                if (_textSize == 0)
                {
                    _textSize = (double)this.FindResource("TextForeSize");
                }
                return _textSize;
            }
        }
        /// <summary>
        /// Caption margin from "TextThick". Only Left is checked to decide whether it is loaded, so
        /// a resource whose Left is 0 is fetched on every read.
        /// </summary>
        public Thickness textThick
        {
            get
            {
                if (_textThick.Left == 0)
                {
                    _textThick = (Thickness)this.FindResource("TextThick");
                }
                return _textThick;
            }
        }
        /// <summary>
        /// Call this if Polygon ROI Drawing is desired
        /// </summary>
        /// <param name="view"></param>
        /// <param name="mouseDownPoint"></param>
        public static void InitSubstitute(DorderixImageView view, Point mouseDownPoint)
        {
            // The owner events are attached here and detached in DoFinishSubstitute. Calling this
            // twice without finishing would attach every handler twice.
            doubleClickTime = GetDoubleClickTime();
            Owner = view;
            Owner.OnScaleChange += OnScaleChangeSubstitute;
            Owner.OnDrawRoi_MouseMoveChange += OnDrawROISubstitute_MouseMove;
            Owner.OnDrawRoi_MouseDownChange += OnDrawROISubstitute_MouseDown;
            Owner.OnDrawRoi_RightMouseUpChange += OnDrawROISubstitute_RightMouseUp;
            MouseDownPoint = mouseDownPoint;
            substitute.Points.Clear();
            substitute.Stroke = SubstituteBrush;
            // Makes the stroke one screen pixel wide at the current zoom. For example, ScaleX 2
            // and ViewScale 1.5 give 1/3.
            substitute.StrokeThickness = 1 / (Owner.sfr.ScaleX * Owner.ViewScale);
            substitute.Opacity = 1;
            if (Owner!=null)
            {
                maxPolygonPointNum = Owner.MaxPolygonPointNum;
            }
            // Index 0 becomes the first fixed vertex and index 1 is the trailing point that
            // follows the mouse. PointNum always names the trailing point's index.
            substitute.Points.Add(MouseDownPoint);
            substitute.Points.Add(MouseDownPoint);
            PointNum = 1;
            IsMoved = false;
            // Puts the preview on the view. DoFinishSubstitute removes it again, and the next
            // InitSubstitute clears its points.
            Owner.AddROIChild(substitute);
        }
        /// <summary>
        /// Pairs with DeInit. Each call adds one more subscription for every child handle and for
        /// this control, so calls should alternate with DeInit.
        /// </summary>
        public void Init()
        {
            if (owner != null)
            {
                foreach (IArea control in childControlList)
                {
                    owner.OnScaleChange += control.OnScaleChange;
                }
                owner.OnScaleChange += OnScaleChange;
                
            }
        }
        /// <summary>
        /// Call this method if control drawn by mouse need to de initialized first
        /// </summary>
        public void DeInit()
        {
            // Removes exactly the handlers Init adds. Vertex handles are not in childControlList
            // and are detached separately in Dispose.
            if (owner != null)
            {
                foreach (IArea control in childControlList)
                {
                    owner.OnScaleChange -= control.OnScaleChange;
                }
                owner.OnScaleChange -= OnScaleChange;
            }
        }
        /// <summary>
        /// 当拉伸、扩展等导致整体大小变动时，调整控制点的大小，值发生改变时调用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="Tag"></param>
        public void OnScaleChange(object sender, object Tag)
        {
            // The sender is expected to be a ScaleTransform, and Tag optionally carries an extra
            // zoom as a double. Dividing by both keeps the border, outline and text a constant
            // size on screen. For example, ScaleX 2 and zoom 1.25 give size 0.4.
            double zoom = 1;
            if (Tag is double)
            {
                zoom = (double)Tag;
            }
            double size = (1 / ((sender as ScaleTransform).ScaleX * (zoom)));
            this.bottomText.FontSize = this.textSize * size;
            this.bd.BorderThickness = new Thickness(size);
            this.bd.Margin = new Thickness(-size);
            this.polygon.StrokeThickness = size;
            // From here zoom is floored at 1, so zooming out never enlarges the handles past their
            // resource size. For example, recWidth 8, ScaleX 2 and zoom 0.5 give wd = 8 / (2 * 1)
            // = 4.
            if (zoom < 1)
            {
                zoom = 1;
            }
            // Side handles scale only across their thin dimension and corner handles in both
            // dimensions. Vertex handles are sized by their own OnScaleChange subscriptions.
            double wd = recWidth / ((sender as ScaleTransform).ScaleX * (zoom));
            this.angle.view.Width = angleWidth / ((sender as ScaleTransform).ScaleX * (zoom));
            this.angle.view.Height = angleHeight / ((sender as ScaleTransform).ScaleX * (zoom));
            this.left.view.Width = wd;
            this.top.view.Height = wd;
            this.right.view.Width = wd;
            this.bottom.view.Height = wd;
            this.top_left.view.Width = wd;
            this.top_left.view.Height = wd;
            this.top_right.view.Width = wd;
            this.top_right.view.Height = wd;
            this.bottom_left.view.Width = wd;
            this.bottom_left.view.Height = wd;
            this.bottom_right.view.Width = wd;
            this.bottom_right.view.Height = wd;
        }
       /// <summary>
        /// 创建多边形时，鼠标移动的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void OnDrawROISubstitute_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Drawing needs an owner with an image loaded. Without either, the move is ignored.
            if (Owner == null)
            {
                return;
            }
            if (Owner.SourceImage.Source == null)
            {
                return;
            }
            // The first move marks the drawing as moved, which the double-click branch requires
            // before it creates an ROI.
            if (!IsMoved) IsMoved = true;
            // Position in SourceImage coordinates, clamped so the trailing point cannot leave the
            // image. The right edge uses Width and the bottom edge uses ActualHeight.
            Point p = e.GetPosition(Owner.SourceImage);
            if (p.X < 0) p.X = 0;
            if (p.Y < 0) p.Y = 0;
            if (p.X > Owner.SourceImage.Width) p.X = Owner.SourceImage.Width;
            if (p.Y > Owner.SourceImage.ActualHeight) p.Y = Owner.SourceImage.ActualHeight;
            // Only the trailing point at PointNum moves. The bounds check avoids an exception
            // after the points have been trimmed or cleared.
            if (PointNum < substitute.Points.Count && PointNum >= 0)
            {
                substitute.Points[PointNum] = p;
            }
        }
        /// <summary>
        /// 创建多边形时，鼠标点击的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void OnDrawROISubstitute_MouseDown(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Every failure is logged instead of thrown, so a bad click cannot break the image
            // view's input handling.
            try
            {
                if (Owner == null)
                {
                    return;
                }
                // Only button events carry ClickCount. A plain MouseEventArgs is ignored.
                if (e is MouseButtonEventArgs)
                {
                    // ClickCount 1 adds a vertex at once and starts a delayed check. ClickCount 2
                    // or more finishes the drawing.
                    if ((e as MouseButtonEventArgs).ClickCount < 2)
                    {
                        
                        // Issues a new token so older pending checks will give up.
                        obj = new object();
                        // Waits out the double-click interval off the UI thread. If no newer click
                        // and no double click occurred, it enforces the vertex cap on the UI
                        // thread.
                        new Thread(() =>
                        {
                            try
                            {
                                object tempObj = obj;
                                // Clears the flag before waiting so that a double click arriving
                                // during the wait can set it and cancel this check.
                                IsDoubleClick = false;
                                Thread.Sleep(doubleClickTime);
                                // Stops if a later click replaced the token or if drawing already
                                // finished, because DoFinishSubstitute sets Owner to null.
                                if (tempObj != obj) return;
                                if (Owner==null)return;
                                // The preview is a UI element, so the check and any point removal
                                // must run on the owner's dispatcher thread.
                                Owner.Dispatcher.Invoke(new Action(() =>
                                {
                                    try
                                    {
                                        if (IsDoubleClick) return;
                                        // Reaching max + 2 points means one vertex too many. For
                                        // example, with max 4, the start point plus four clicks
                                        // gives 6 points and 5 fixed vertices, so the alert fires
                                        // and the last fixed vertex (the point just before the
                                        // trailing one) is removed to leave 4.
                                        if (substitute.Points.Count >= (maxPolygonPointNum + 2))
                                        {
                                            if (Owner.OnControlAlert != null)
                                            {
                                                Owner.OnControlAlert(Owner, AppLocalizationService.GetLang("多边形点数不超过") + " " + maxPolygonPointNum);
                                                // Takes mouse capture back on the image after
                                                // raising the alert, so drawing input keeps reaching
                                                // it.
                                                if (Owner.SourceImage != null) Owner.SourceImage.CaptureMouse();
                                            }
                                            if (substitute.Points.Count > 1)
                                            {
                                                PointNum--;
                                                substitute.Points.RemoveAt(substitute.Points.Count - 2);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LogHelper.Error("Message:" + ex.Message + "StackTrace:" + ex.StackTrace);
                                    }

                                }));
                            }
                            catch (Exception ex)
                            {
                                LogHelper.Error("Message:" + ex.Message + "StackTrace:" + ex.StackTrace);
                            }

                        }).Start();
                        // Synchronous guard: once the count has already reached max + 3, further
                        // clicks add nothing, even before the delayed check runs.
                        if (substitute.Points.Count >= (maxPolygonPointNum + 3))
                        {
                            return;
                        }
                        // Ignores a click whose trailing point lies within Owner.Radio of the last
                        // fixed vertex, which prevents duplicate vertices. For example, with Radio
                        // 2 a 1.5-unit gap is ignored.
                        int tempnum = substitute.Points.Count - 2;
                        if (tempnum >= 0)
                        {
                            Point endpoint = substitute.Points.Last();
                            Point frontPoint = substitute.Points[tempnum];
                            Vector v = new Vector(endpoint.X - frontPoint.X, endpoint.Y - frontPoint.Y);
                            if (v.Length < 1 * Owner.Radio) return;
                        }
                        // Appends a copy of the trailing point's position. The old trailing point
                        // becomes fixed, and the new copy at PointNum + 1 follows the mouse from
                        // then on.
                        Point p = new Point();
                        if (PointNum >= 0 && PointNum < substitute.Points.Count)
                        {
                            p = substitute.Points[PointNum];
                        }
                        PointNum++;
                        substitute.Points.Add(p);
                    }
                    else
                    {
                        //双击（提前结束）
                        IsDoubleClick = true;
                        // With PointNum 2 there are too few vertices for a polygon. Every point is
                        // removed and drawing ends without an ROI.
                        if (PointNum == 2)
                        {
                            while (substitute.Points.Count > 0)
                            {
                                substitute.Points.RemoveAt(substitute.Points.Count - 1);
                                PointNum--;
                            }
                            DoFinishSubstitute();
                        }
                        else
                        {
                            // Trims the preview to at most max + 1 points, that is, max vertices
                            // plus the trailing point.
                            while (substitute.Points.Count > (maxPolygonPointNum + 1))
                            {
                                substitute.Points.RemoveAt(substitute.Points.Count - 1);
                                PointNum--;
                            }
                            //生成
                            if (IsMoved && (PointNum > 2))
                            {
                                // Starts from the owner's extended parameter for polygons when one
                                // is supplied, and falls back to a new parameter otherwise.
                                DorderixPolygonRoiParameter preg = Owner.DoGetExtendROIParam(RoiUIType.Polygon) as DorderixPolygonRoiParameter;
                                if (preg == null)
                                {
                                    preg = new DorderixPolygonRoiParameter();
                                }
                                // Drops the trailing point so only fixed vertices are converted.
                                substitute.Points.RemoveAt(substitute.Points.Count - 1);
                                foreach(Point point in substitute.Points)
                                {
                                    PolygonPoint criteriapoint = new PolygonPoint();
                                    // Converts display coordinates to image pixels with image =
                                    // display / Radio - 0.5, the inverse of the mapping used by
                                    // PointsDataDraw. For example, with Radio 2, display 21
                                    // becomes 10.
                                    criteriapoint.x = (float)(point.X / Owner.Radio - 0.5);
                                    criteriapoint.y = (float)(point.Y / Owner.Radio - 0.5);
                                    preg.PolygonPoints.Add(criteriapoint);
                                    // The same vertices are also stored as doubles in the
                                    // IPolygonROI view of the parameter, so both point lists start
                                    // with equal length and values.
                                    IPolygonROI criteria2 = preg as IPolygonROI;
                                    criteria2.PolygonPoints.Add(new Point((point.X / Owner.Radio - 0.5), (point.Y / Owner.Radio - 0.5)));
                                }
                                preg.Name = "多边形";
                                preg.Sign = true;
                                // Adding the parameter to RoiList hands the new polygon to the
                                // owner.
                                Owner.RoiList.Add(preg);

                            }
                            // Runs on every double click that reaches this branch, whether or not
                            // an ROI was created, so the draw handlers are always detached.
                            DoFinishSubstitute();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("Message:" + ex.Message + "StackTrace:" + ex.StackTrace);
            }
        }
        /// <summary>
        /// 创建多边形时，鼠标右键的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void OnDrawROISubstitute_RightMouseUp(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Removes the last fixed vertex. After the decrement PointNum indexes that vertex, and
            // once it is removed the trailing point shifts down into the same index. For example,
            // [a, b, c, t] with PointNum 3 becomes [a, b, t] with PointNum 2.
            if (PointNum > 0)
            {
                PointNum--;
                substitute.Points.RemoveAt(PointNum);
            }
            // Once only the trailing point remains, drawing ends without an ROI.
            if (PointNum == 0)
            {
                DoFinishSubstitute();
            }
        }
        /// <summary>
        /// 是否完成创建多边形
        /// </summary>
        public static void DoFinishSubstitute()
        {
            // Does nothing when drawing has not started or has already finished.
            if (Owner == null)
            {
                return;
            }
            // Leaves the owner's drawing mode and releases the capture taken during drawing,
            // before the four handlers attached by InitSubstitute are removed.
            Owner.IsDrawRoi = false;
            Owner.RemoveROIChild(substitute);
            Owner.SourceImage.ReleaseMouseCapture();
            Owner.OnScaleChange -= OnScaleChangeSubstitute;
            Owner.OnDrawRoi_MouseMoveChange -= OnDrawROISubstitute_MouseMove;
            Owner.OnDrawRoi_MouseDownChange -= OnDrawROISubstitute_MouseDown;
            Owner.OnDrawRoi_RightMouseUpChange -= OnDrawROISubstitute_RightMouseUp;
            // Clearing Owner makes later drawing events and pending delayed checks return early,
            // and it means a new drawing must start with InitSubstitute.
            Owner = null;
        }
        /// <summary>
        /// 当横纵向的缩放值改变时，返回值为具体的值，单位为倍
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void OnScaleChangeSubstitute(object sender, object e)
        {
            // Keeps the preview stroke one pixel wide while drawing. Only the sender's ScaleX is
            // used here, while InitSubstitute also divides by ViewScale.
            substitute.StrokeThickness=1/(sender as ScaleTransform).ScaleX;
        }
        #endregion
        //Properties
        #region 依赖属性（位置及大小）
        #region PolygonPoints
        /// <summary>
        /// 多边形的点的位置的依赖属性，相对左上角（缩小的图片）
        /// </summary>
        public ObservableCollection<PolygonPoint> PolygonPoints
        {
            // Points in image coordinates. Assigning a new collection triggers a full rebuild, but
            // changing items inside the current collection does not.
            get { return (ObservableCollection<PolygonPoint>)GetValue(PolygonPointsProperty); }
            set { SetValue(PolygonPointsProperty, value); }
        }
        /// <summary>
        /// 当该依赖属性有改变时调用的事件，值发生改变时也会调用
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnPolygonPointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((d as DorderixPolygon)).PointsDataDrawT((d as DorderixPolygon)
                    .PolygonPoints);
            ((d as DorderixPolygon)).OnChangeOnPolygonPoints();
           
        }
        /// <summary>
        /// 编辑状态下图形尺寸改变后的点数据重新生成（不改变外部数据）
        /// </summary>
        /// <param name="list"></param>
        private void PointsDataDrawE(System.Collections.IList list, bool IsChangeStructure)
        {
            // Recomputes the display bounding box from the data. The caller must first reset min_x
            // and min_y to double.MaxValue and max_x and max_y to 0, because the loop only widens
            // the existing values.
            tlt.Angle = 0;
            foreach (PolygonPoint value in list)
            {
                if (min_x > (value.x + 0.5) * owner.Radio) min_x = (value.x + 0.5) * owner.Radio;
                if (max_x < (value.x + 0.5) * owner.Radio) max_x = (value.x + 0.5) * owner.Radio;
                if (min_y > (value.y + 0.5) * owner.Radio) min_y = (value.y + 0.5) * owner.Radio;
                if (max_y < (value.y + 0.5) * owner.Radio) max_y = (value.y + 0.5) * owner.Radio;
            }
            // Moves the control so that the bounding box's top-left corner becomes its content
            // origin.
            OriginPoint = new Point(min_x, min_y);
            // Reuses the existing handles and polygon points by index instead of rebuilding them,
            // so the list must hold at least as many items as there are handles.
            for (int y = 0; y < squareAreas.Count; y++)
            {
                PolygonPoint item = (PolygonPoint)list[y];
                SquareArea area = squareAreas[y];
                // Handle positions are taken from the item's X and Y, while the polygon point is
                // taken from its x and y. Both are then offset to be relative to the bounding
                // box's corner.
                area.X = (item.X + 0.5) * owner.Radio - OriginPoint.X;
                area.Y = (item.Y + 0.5) * owner.Radio - OriginPoint.Y;
                Point p = new Point()
                {
                    X = (item.x + 0.5) * owner.Radio - min_x,
                    Y = (item.y + 0.5) * owner.Radio - min_y
                };
                polygon.Points[y] = p;
                // Proportions are stored again only after a vertex drag, which is the only case
                // where the shape's structure changes. Moves, resizes and rotations keep the old
                // proportions so that later resizes scale from them. If every point shares one x
                // or one y, that span is 0 and the ratio becomes NaN or infinite.
                if (IsChangeStructure)
                {
                    squareAreas[y].OldRateX = p.X / (max_x - min_x);
                    squareAreas[y].OldRateY = p.Y / (max_y - min_y);
                }
            }
            // Resizes the control to the new span plus the handle band on each side.
            ZWidth = max_x - min_x;
            ZHeight = max_y - min_y;
        }
        /// <summary>
        /// 当外界传点的依赖属性值发生改变后，即根据这些点重新画出图形，同时更改图形本身的点属性，以供其它修改
        /// </summary>
        /// <param name="list"></param>
        private void PointsDataDrawT(System.Collections.IList list)
        {
            // Full rebuild: resets the rotation, clears the outline and removes every vertex
            // handle from the visual tree before new ones are created from the list.
            tlt.Angle = 0;
            polygon.Points.Clear();
            foreach (SquareArea item in squareAreas)
            {
                WokeView.Children.Remove(item);
            }
            squareAreas.Clear();
            PointsDataDraw(list);
        }
        private void PointsDataDraw(System.Collections.IList list)
        {
            // Without an owner there is no Radio to map coordinates, so nothing is drawn.
            if (owner == null)
            {
                return;
            }
            // Bounding box in display coordinates. For example, with Radio 2 the points (10,20),
            // (30,20) and (20,40) map to x 21, 61, 41 and y 41, 41, 81, giving min (21,41) and max
            // (61,81).
            foreach (PolygonPoint value in list)
            {
                if (min_x > (value.x + 0.5) * owner.Radio) min_x = (value.x + 0.5) * owner.Radio;
                if (max_x < (value.x + 0.5) * owner.Radio) max_x = (value.x + 0.5) * owner.Radio;
                if (min_y > (value.y + 0.5) * owner.Radio) min_y = (value.y + 0.5) * owner.Radio;
                if (max_y < (value.y + 0.5) * owner.Radio) max_y = (value.y + 0.5) * owner.Radio;
            }
            // OriginPoint sets Canvas.Left and Canvas.Top to the corner minus recWidth, which
            // places the polygon inside the handle band.
            OriginPoint = new Point(min_x, min_y);
            foreach (PolygonPoint item in list)
            {
                // Converts each point to coordinates relative to the bounding box. In the example
                // above this gives (0,0), (40,0) and (20,40).
                Point p = new Point()
                {
                    X = (item.x + 0.5) * owner.Radio - min_x,
                    Y = (item.y + 0.5) * owner.Radio - min_y
                };
                polygon.Points.Add(p);
                // One invisible handle per vertex. UserControl_MouseEnter and
                // UserControl_MouseLeave show and hide the handles.
                SquareArea area = new SquareArea()
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
                area.Width = recWidth;
                area.Height = recWidth;
                area.Opacity = 0;
                // Two-way bindings to the item's X and Y, so setting TX and TY on the handle after
                // a drag writes the new image coordinates back into the data item.
                area.SetBinding(SquareArea.TXProperty, new Binding("X") { Mode = BindingMode.TwoWay });
                area.SetBinding(SquareArea.TYProperty, new Binding("Y") { Mode = BindingMode.TwoWay });
                area.Container = this;
                // The handle's Index matches its point in polygon.Points, and the vertex drag code
                // uses it to move the right point.
                area.Index = polygon.Points.Count - 1;
                area.DataContext = item;
                // Position as a fraction of the box. In the example the vertices get (0,0), (1,0)
                // and (0.5,1). A resize later multiplies these fractions by the new content size.
                area.OldRateX = p.X / (max_x - min_x);
                area.OldRateY = p.Y / (max_y - min_y);
                // Keeps the handle's size in step with zoom. Dispose removes this subscription.
                owner.OnScaleChange += area.OnScaleChange;
                if (owner != null)
                {
                    // Sets the handle's starting size for the current combined zoom, sfr.ScaleX
                    // times viewScal.
                    area.SetScaleUI(owner.sfr.ScaleX * owner.viewScal);
                }
                else
                {
                    area.SetScaleUI(owner.sfr.ScaleX);
                }
                WokeView.Children.Add(area);
                squareAreas.Add(area);
            }
            // Sets Width and Height to the span plus the band on each side. In the example both
            // become 40 + 2 * recWidth.
            ZWidth = max_x - min_x;
            ZHeight = max_y - min_y;
        }
        private void OnChangeOnPolygonPoints()
        {
            // Uses the weak event manager, so the collection does not keep this control alive.
            // Each newly assigned collection gets its own subscription.
            CollectionChangedEventManager.AddHandler(PolygonPoints, PolygonPoints_CollectionChanged);
        }
        /// <summary>
        /// 集合改变后的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PolygonPoints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
            }
        }
        #endregion

        #region TAngle
        /// <summary>
        /// 角度的依赖属性，给到外部的数据
        /// </summary>
        public double TAngle
        {
            // Rotation in degrees that is stored back in the data when a drag ends. Setting it
            // rotates the shape immediately through OnChangeAngle.
            get { return (double)GetValue(TAngleProperty); }
            set { SetValue(TAngleProperty, value); }
        }
        public static readonly DependencyProperty TAngleProperty =
            DependencyProperty.Register("TAngle", typeof(double), typeof(DorderixPolygon),
            new PropertyMetadata((double)(0), OnTAngleChanged));
        /// <summary>
        /// 依赖属性发生改变时的事件（外部改变即调用）
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnTAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((d as DorderixPolygon)).OnChangeAngle();
        }
        private void OnChangeAngle()
        {
            // tlt is the control's rotation transform. OnChangeWidth and OnChangHeight keep its
            // centre in the middle of the control.
            this.tlt.Angle = TAngle;
        }
        #endregion

        #region TWidth
        /// <summary>
        /// 在复原时，外部给到等比例缩放后的尺寸，重新画的依赖属性
        /// </summary>
        public double TWidth
        {
            // Content width without the handle band. Setting it resizes the control. The drag code
            // sets it when the mouse button is released.
            get { return (double)GetValue(TWidthProperty); }
            set { SetValue(TWidthProperty, value); }
        }
        public static readonly DependencyProperty TWidthProperty =
            DependencyProperty.Register("TWidth", typeof(double), typeof(DorderixPolygon),
            new PropertyMetadata((double)(0), OnTWidthChanged));
        /// <summary>
        /// 依赖属性发生改变时的事件（外部改变即调用）
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnTWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((d as DorderixPolygon)).OnChangeWidth();
        }
        /// <summary>
        /// Called when [size change].
        /// </summary>
        private void OnChangeWidth()
        {
            if (TWidth >= 0)
            {
                // Adds the band back on both sides and moves the rotation centre to the new
                // middle. Negative values are ignored.
                this.Width = TWidth + recWidth * 2;
                tlt.CenterX = this.Width / 2;
            }
        }
        #endregion

        #region THeight
        /// <summary>
        /// 在复原时，外部给到等比例缩放后的尺寸，重新画的依赖属性
        /// </summary>
        public double THeight
        {
            // Content height without the handle band, handled like TWidth.
            get { return (double)GetValue(THeightProperty); }
            set { SetValue(THeightProperty, value); }
        }
        public static readonly DependencyProperty THeightProperty =
            DependencyProperty.Register("THeight", typeof(double), typeof(DorderixPolygon),
            new PropertyMetadata((double)(0), OnTHeightChanged));
        /// <summary>
        /// 依赖属性发生改变时的事件（外部改变即调用）
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnTHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((d as DorderixPolygon)).OnChangHeight();
        }
        /// <summary>
        /// Called when [size change].
        /// </summary>
        private void OnChangHeight()
        {
            if (THeight >= 0)
            {
                // Same rule as for width: band on both sides, centre kept in the middle, negative
                // values ignored.
                this.Height = THeight + recWidth * 2;
                tlt.CenterY = this.Height / 2;
            }
        }
        #endregion

        #region OriginPoint
        /// <summary>
        /// 位置的依赖属性，相对左上角（缩小的图片）
        /// </summary>
        public Point TOriginPoint
        {
            // Content origin on the Canvas. Setting it moves the control without changing its
            // size.
            get { return (Point)GetValue(TOriginPointProperty); }
            set { SetValue(TOriginPointProperty, value); }
        }
        public static readonly DependencyProperty TOriginPointProperty =
            DependencyProperty.Register("TOriginPoint", typeof(Point), typeof(DorderixPolygon),
            new PropertyMetadata(new Point(0, 0), OnTOriginPointChanged));
        /// <summary>
        /// 依赖属性发生改变时的事件（外部改变即调用）
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnTOriginPointChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((d as DorderixPolygon)).OnChangOriginPoint();
        }
        private void OnChangOriginPoint()
        {
            // Canvas position = origin minus the band. Infinite results are skipped so the
            // control's position is never set to infinity.
            double tempt = TOriginPoint.X - recWidth;
            if (!Double.IsInfinity(tempt))
            {
                this.SetValue(Canvas.LeftProperty, tempt);
            }
            tempt = TOriginPoint.Y - recWidth;
            if (!Double.IsInfinity(tempt))
            {
                this.SetValue(Canvas.TopProperty, tempt);
            }
        }
        #endregion
        #endregion
        //Fields
        private List<Control> childControlList = new List<Control>();//所有的子区域
        /// <summary>
        /// Vertex handles in the same order as polygon.Points. PointsDataDraw rebuilds this list
        /// and PointsDataDrawE reuses it.
        /// </summary>
        private List<SquareArea> squareAreas = new List<SquareArea>();//所有的子区域
        /// <summary>
        /// Name of the element whose drag is in progress. zparent_MouseMove chooses its resize,
        /// move or rotate branch from this name.
        /// </summary>
        private string curType = "";
        /// <summary>
        /// Handle that started the current drag, set by BeginDrag and cleared on mouse up. A
        /// SquareArea here means a vertex drag.
        /// </summary>
        private IArea curControl = null;
        /// <summary>
        /// Control size captured by BeginDrag. The rotation branch checks corners against this size
        /// instead of the size being changed during the drag.
        /// </summary>
        double oldHeight = 0;
        double oldWeight = 0;
        /// <summary>
        /// Caches behind recWidth, angleWidth, angleHeight, textSize and textThick, where 0 means
        /// not yet loaded.
        /// </summary>
        double _recWidth = 0;
        double _angleWidth = 0;
        double _angleHeight = 0;
        double _textSize = 0;
        Thickness _textThick;
        /// <summary>
        /// Called by DoCallBack with the DataContext after a drag that changed the points.
        /// </summary>
        public SizeChange OnTheSizeChange;
        /// <summary>
        /// Display-coordinate bounding box of the points. The min fields start at double.MaxValue
        /// and the max fields at 0 so the next scan can only narrow or widen them. Mouse up resets
        /// them before each recompute.
        /// </summary>
        double min_x = double.MaxValue;
        double max_x = 0;
        double min_y = double.MaxValue;
        double max_y = 0;
        #region 点的重绘
        /// <summary>
        /// Canvas-space shift of the shape centre built up during one mouse move. Later code halves
        /// it when placing the control.
        /// </summary>
        private double centreShiftX = 0;
        private double centreShiftY = 0;
        /// <summary>
        /// Smallest change treated as movement, so tiny mouse jitter does not mark the ROI as
        /// changed.
        /// </summary>
        private const double _Min = 0.0001;
        #endregion
        //constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="DorderixPolygon" /> class.
        /// </summary>
        public DorderixPolygon()
        {
            // Registers the nine frame handles and the rotation handle, and points each one back
            // at this control so its mouse events can call BeginDrag.
            this.InitializeComponent();
            childControlList.Add(move);
            childControlList.Add(top_left);
            childControlList.Add(top);
            childControlList.Add(top_right);
            childControlList.Add(left);
            childControlList.Add(right);
            childControlList.Add(bottom_left);
            childControlList.Add(bottom);
            childControlList.Add(bottom_right);
            childControlList.Add(angle);
            foreach (IArea control in childControlList)
            {
                control.Container = this;
            }
            // Default Canvas position until OriginPoint or TOriginPoint places the control.
            this.SetValue(Canvas.LeftProperty, (double)10);
            this.SetValue(Canvas.TopProperty, (double)10);
        }
        /// <summary>
        /// 角度初始化
        /// </summary>
        public double Angle
        {
            // Setter only accepts angles from -180 to 180 and silently ignores others. It centres
            // the rotation on the control before applying the angle.
            get { return tlt.Angle; }
            set
            {
                if (value>=-180&&value<=180)
                {
                    tlt.CenterX = Width / 2;
                    tlt.CenterY = Height / 2; 
                    tlt.Angle = value;
                }
               
            }
        }
        public Point VirtualPoint { get; set; }
        /// <summary>
        /// 位置初始化
        /// </summary>
        public Point OriginPoint
        {
            get
            {
                // Content origin = Canvas position plus the band. For example, Left 13 with
                // recWidth 8 gives X 21.
                return new Point((double)this.GetValue(Canvas.LeftProperty) + recWidth, (double)this.GetValue(Canvas.TopProperty) + recWidth);
            }
            set
            {
                this.SetValue(Canvas.LeftProperty, value.X - recWidth);
                this.SetValue(Canvas.TopProperty, value.Y - recWidth);
            }
        }
        /// <summary>
        /// 宽度初始化
        /// </summary>
        public double ZWidth
        {
            // Content width. The setter ignores values that would make Width negative.
            get { return Width - recWidth * 2; }
            set
            {
                if (value + recWidth * 2 >= 0) Width = value + recWidth * 2;
            }
        }
        /// <summary>
        /// 高度初始化
        /// </summary>
        public double ZHeight
        {
            // Content height with the same rule as ZWidth.
            get { return Height - recWidth * 2; }
            set
            {
                if (value + recWidth * 2 >= 0) Height = value + recWidth * 2;
            }
        }
        //鼠标进入离开事件（整体）
        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // Shows the move handle and the vertex handles while the mouse is over the control.
            // UserControl_MouseLeave hides them again.
            move.Opacity = 1;
            foreach (Control control in squareAreas)
            {
                control.Opacity = 1;
            }
        }
        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            move.Opacity = 0;
            foreach (Control control in squareAreas)
            {
                control.Opacity = 0;
            }
        }
        /// <summary>
        /// 找到是哪个区域按下left down
        /// </summary>
        /// <param name="rectangleArea"></param>
        /// <param name="e"></param>
        public void BeginDrag(FrameworkElement rectangleArea, MouseEventArgs e)
        {
            // Starts a drag: clears the change flag, remembers which handle started it and the
            // current size, and captures the mouse so moves and the button release keep arriving
            // here.
            IsParamChanged = false;
            isDragging = true;
            curType = rectangleArea.Name;
            if (rectangleArea is IArea)
            {
                curControl = rectangleArea as IArea;
            }
            oldHeight = Height;
            oldWeight = Width;
            this.CaptureMouse();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Walks up the visual tree to the nearest Canvas and listens to its MouseMove, so
            // drags keep tracking while the mouse is anywhere over that Canvas. This runs only
            // once, because it is skipped after parent is set.
            if (parent == null)
            {
                DependencyObject d = VisualTreeHelper.GetParent(this);
                while (true)
                {
                    if (d is Canvas)
                    {
                        break;
                    }
                    else
                    {
                        d = VisualTreeHelper.GetParent(d);
                    }
                }
                parent = d as Canvas;
                parent.MouseMove += zparent_MouseMove;
            }
        }
        private void zparent_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves only matter while a drag started by BeginDrag is in progress.
            if (isDragging)
            {
                //拖动单个顶点
                if (curControl is SquareArea)
                {
                    // Vertex drag: the handle's new position is the mouse position minus the grab
                    // offset, plus half the band to aim at the handle's centre.
                    Point mousePoint = e.GetPosition(WokeView);
                    SquareArea area = curControl as SquareArea;
                    double oldX = area.X;
                    double oldY = area.Y;
                    double newX = mousePoint.X - curControl.CurPoint.X + recWidth / 2;
                    double newY = mousePoint.Y - curControl.CurPoint.Y + recWidth / 2;
                    // Updates the handle and its outline point only when the position changed by
                    // more than _Min. Only then is the ROI marked as changed.
                    if (Math.Abs(oldX - newX) > _Min || Math.Abs(oldY - newY) > _Min)
                    {
                        area.X = newX;
                        area.Y = newY;
                        polygon.Points[area.Index] = new Point(area.X, area.Y);
                        IsParamChanged = true;
                    }
                    // A vertex drag does not change the frame size, position or angle, so the rest
                    // of the method is skipped.
                    return;
                }
                double tempHeight = 0;
                double tempWidth = 0;
                double newLeft = 0;
                double newTop = 0;
                double newAngle = 0;
                //获取鼠标移动点parent
                Point point = e.GetPosition(parent);
                //计算原点VirtualPoint
                Point VirtualPoint = new Point((double)this.GetValue(Canvas.LeftProperty), (double)this.GetValue(Canvas.TopProperty));
                //计算正弦余弦
                double sinVal = Math.Sin(tlt.Angle * Math.PI / 180.0);
                double cosVal = Math.Cos(tlt.Angle * Math.PI / 180.0);
                centreRotation.Angle = tlt.Angle;
                centreRotation.CenterX = VirtualPoint.X + Width / 2;
                centreRotation.CenterY = VirtualPoint.Y + Height / 2;
                // Undoes the shape's rotation about its centre, so the branches below can measure
                // the mouse in the shape's unrotated frame.
                point = centreRotation.Inverse.Transform(point);
                tempWidth = Width;
                tempHeight = Height;
                //坐标平移转换 
                newAngle = tlt.Angle;

                // originRotation rotates about the origin, turning a local offset into a Canvas offset.
                originRotation.Angle = tlt.Angle;
                originRotation.CenterX = 0;
                originRotation.CenterY = 0;

                // centreShiftX and centreShiftY collect the Canvas-space shift of the shape centre from
                // the branch taken below.
                centreShiftX = 0;
                centreShiftY = 0;
                //根据选择的控制点进行相应的调整操作
                switch (curType)
                {
                    // Whole-control drag: the mouse offset from the grab point, rotated back into
                    // Canvas space, becomes the centre shift.
                    case "userControl":
                        newLeft = point.X - VirtualPoint.X - CurPoint.X;
                        newTop = point.Y - VirtualPoint.Y - CurPoint.Y;
                        if (Math.Abs(newLeft) > _Min || Math.Abs(newTop) > _Min)
                        {
                            CPoint = originRotation.Transform(new Point(newLeft, newTop));
                            centreShiftX += CPoint.X;
                            centreShiftY += CPoint.Y;
                            IsParamChanged = true;
                        }
                        break;
                    // Move handle: the offset is measured from the handle's centre, and the shift
                    // is rotated into Canvas space before the centre is checked against the
                    // parent.
                    case "move":
                        newLeft = point.X - VirtualPoint.X - curControl.CurPoint.X + (move.Width - Width) / 2;
                        newTop = point.Y - VirtualPoint.Y - curControl.CurPoint.Y + (move.Height - Height) / 2;

                        //坐标平移转换
                        CPoint = originRotation.Transform(new Point(newLeft, newTop));
                        // New centre of the shape, using half of the shift as the final placement
                        // does. If the centre would leave the parent, the shift is changed by
                        // twice the overshoot so the centre lands exactly on the edge. For
                        // example, Left 0, Width 40 and shift -60 give centre -10, so the shift
                        // becomes -40 and the centre 0.
                        Point CTPoint = new Point(0, 0);
                        CTPoint.X = VirtualPoint.X + CPoint.X / 2 + Width / 2;
                        CTPoint.Y = VirtualPoint.Y + CPoint.Y / 2 + Height / 2;

                        double zrec = 0;
                        if (CTPoint.X < 0)
                        {
                            zrec = -CTPoint.X;
                            CPoint.X = CPoint.X + zrec * 2;
                        }
                        if (CTPoint.X > parent.ActualWidth)
                        {
                            zrec = parent.ActualWidth - CTPoint.X;
                            CPoint.X = CPoint.X + zrec * 2;
                        }
                        if (CTPoint.Y < 0)
                        {
                            zrec = -CTPoint.Y;
                            CPoint.Y = CPoint.Y + zrec * 2;
                        }
                        if (CTPoint.Y > parent.ActualHeight)
                        {
                            zrec = parent.ActualHeight - CTPoint.Y;
                            CPoint.Y = CPoint.Y + zrec * 2;
                        }
                        centreRotation.CenterX = VirtualPoint.X + CPoint.X / 2 + Width / 2;
                        centreRotation.CenterY = VirtualPoint.Y + CPoint.Y / 2 + Height / 2;
                        newLeft = VirtualPoint.X + CPoint.X / 2;
                        newTop = VirtualPoint.Y + CPoint.Y / 2;

                        double tempTop = 0;
                        double tempLeft = 0;
                        //平移调整
                        Point newframePoint = new Point(newLeft + recWidth, newTop + recWidth);
                        newframePoint = centreRotation.Transform(newframePoint);
                        if (!JudgeBorderByPoint(newframePoint))
                        {
                            JudgeBorderM(newframePoint, ref tempTop, ref tempLeft);
                        }
                        newframePoint = new Point(newLeft + Width - recWidth, newTop + recWidth);
                        newframePoint = centreRotation.Transform(newframePoint);
                        if (!JudgeBorderByPoint(newframePoint))
                        {
                            JudgeBorderM(newframePoint, ref tempTop, ref tempLeft);
                        }
                        newframePoint = new Point(newLeft + recWidth, newTop + Height - recWidth);
                        newframePoint = centreRotation.Transform(newframePoint);
                        if (!JudgeBorderByPoint(newframePoint))
                        {
                            JudgeBorderM(newframePoint, ref tempTop, ref tempLeft);
                        }
                        newframePoint = new Point(newLeft + Width - recWidth, newTop + Height - recWidth);
                        newframePoint = centreRotation.Transform(newframePoint);
                        if (!JudgeBorderByPoint(newframePoint))
                        {
                            JudgeBorderM(newframePoint, ref tempTop, ref tempLeft);
                        }
                        // Shrinks both sides by the largest overshoot found, never below twice the
                        // band.
                        tempHeight = Height - tempTop * 2 < recWidth * 2 ? recWidth * 2 : Height - tempTop * 2;
                        tempWidth = Width - tempLeft * 2 < recWidth * 2 ? recWidth * 2 : Width - tempLeft * 2;
                        centreShiftX += CPoint.X;
                        centreShiftY += CPoint.Y;
                        break;
                    // Corner handles combine one vertical and one horizontal edge helper. Each
                    // helper adds its own rotated shift to the centre.
                    case "top_left":
                        InitTop(point, VirtualPoint, ref newTop, ref tempHeight, 0.5);
                        InitLeft(point, VirtualPoint, ref newLeft, ref tempWidth, 0.5);
                        break;
                    case "top":
                        InitTop(point, VirtualPoint, ref newTop, ref tempHeight, 1);
                        break;
                    case "top_right":
                        InitTop(point, VirtualPoint, ref newTop, ref tempHeight, 0.5);
                        InitRight(point, VirtualPoint, ref newLeft, ref tempWidth, 0.5);
                        break;
                    case "left":
                        InitLeft(point, VirtualPoint, ref newLeft, ref tempWidth, 1);
                        break;
                    case "right":
                        InitRight(point, VirtualPoint, ref newLeft, ref tempWidth, 1);
                        break;
                    case "bottom_left":
                        InitBottom(point, VirtualPoint, ref newTop, ref tempHeight, 0.5);
                        InitLeft(point, VirtualPoint, ref newLeft, ref tempWidth, 0.5);
                        break;
                    case "bottom":
                        InitBottom(point, VirtualPoint, ref newTop, ref tempHeight, 1);
                        break;
                    case "bottom_right":
                        InitBottom(point, VirtualPoint, ref newTop, ref tempHeight, 0.5);
                        InitRight(point, VirtualPoint, ref newLeft, ref tempWidth, 0.5);
                        break;
                    case "angle":
                        // Rotation: the angle is the direction from the shape's centre to the
                        // rotation handle's centre, measured in Canvas space with y pointing down.
                        // A handle directly right of the centre gives 0 and one directly below
                        // gives 90.
                        CPoint = new Point(VirtualPoint.X + Width / 2, VirtualPoint.Y + Height / 2);
                        Point per = new Point(point.X - curControl.CurPoint.X + angleWidth / 2, point.Y - curControl.CurPoint.Y + angleHeight / 2);
                        per = centreRotation.Transform(per);
                        double z = Math.Atan2(per.Y - CPoint.Y, per.X - CPoint.X);
                        newAngle = (z * 180) / Math.PI;
                        double tempTop2 = 0;
                        double tempLeft2 = 0;
                        RotateTransform newAngleRotation = new RotateTransform()
                        {
                            CenterX = centreRotation.CenterX,
                            CenterY = centreRotation.CenterY,
                            Angle = newAngle
                        };
                        // Rotates the four inner corners of the drag-start size by the new angle.
                        // A corner outside the parent makes JudgeBorderAngle shrink the frame so
                        // the shape fits.
                        Point tempPoint = new Point(CPoint.X - oldWeight / 2 + recWidth, CPoint.Y - oldHeight / 2 + recWidth);
                        tempPoint = newAngleRotation.Transform(tempPoint);
                        if (!JudgeBorderByPoint(tempPoint))
                        {
                            JudgeBorderAngle(tempPoint, ref tempTop2, ref tempLeft2);
                        }
                        tempPoint = new Point(CPoint.X + oldWeight / 2 - recWidth, CPoint.Y - oldHeight / 2 + recWidth);
                        tempPoint = newAngleRotation.Transform(tempPoint);
                        if (!JudgeBorderByPoint(tempPoint))
                        {
                            JudgeBorderAngle(tempPoint, ref tempTop2, ref tempLeft2);
                        }
                        tempPoint = new Point(CPoint.X - oldWeight / 2 + recWidth, CPoint.Y + oldHeight / 2 - recWidth);
                        tempPoint = newAngleRotation.Transform(tempPoint);
                        if (!JudgeBorderByPoint(tempPoint))
                        {
                            JudgeBorderAngle(tempPoint, ref tempTop2, ref tempLeft2);
                        }
                        tempPoint = new Point(CPoint.X + oldWeight / 2 - recWidth, CPoint.Y + oldHeight / 2 - recWidth);
                        tempPoint = newAngleRotation.Transform(tempPoint);
                        if (!JudgeBorderByPoint(tempPoint))
                        {
                            JudgeBorderAngle(tempPoint, ref tempTop2, ref tempLeft2);
                        }
                        // Like the move branch, this shrinks from the size captured at drag start,
                        // with the band width as the lower limit on each side.
                        tempHeight = oldHeight - tempTop2 * 2 < recWidth * 2 ? recWidth * 2 : oldHeight - tempTop2 * 2;
                        tempWidth = oldWeight - tempLeft2 * 2 < recWidth * 2 ? recWidth * 2 : oldWeight - tempLeft2 * 2;
                        break;

                }
                //调整平移后的属性值
                newLeft = VirtualPoint.X + (Width + centreShiftX - tempWidth) / 2;
                newTop = VirtualPoint.Y + (Height + centreShiftY - tempHeight) / 2;
                //Canvas外部的属性修改
                bool sizeChanged = false;
                // Assigns only values that changed, so unchanged moves do not trigger extra
                // layout. sizeChanged decides whether the vertices must be scaled.
                if (tempWidth != Width)
                {
                    Width = tempWidth;
                    sizeChanged = true;
                }
                if (tempHeight != Height)
                {
                    Height = tempHeight;
                    sizeChanged = true;
                }
                if (newAngle != tlt.Angle) tlt.Angle = newAngle;
                if (newLeft != (double)this.GetValue(Canvas.LeftProperty)) this.SetValue(Canvas.LeftProperty, newLeft);
                if (newTop != (double)this.GetValue(Canvas.TopProperty)) this.SetValue(Canvas.TopProperty, newTop);
                // Keeps the rotation centre in the middle of the possibly resized control.
                tlt.CenterX = Width / 2;
                tlt.CenterY = Height / 2;
                // Writes each vertex's image coordinates into TX and TY using display / Radio -
                // 0.5 and the new origin. The two-way bindings then push them into the data items.
                for (int i = 0; i < squareAreas.Count; i++)
                {
                    squareAreas[i].TX = (float)((squareAreas[i].X + OriginPoint.X) / owner.Radio - 0.5);
                    squareAreas[i].TY = (float)((squareAreas[i].Y + OriginPoint.Y) / owner.Radio - 0.5);
                }
                // After a resize, each vertex is placed at its stored fraction of the new content
                // box. For example, a fraction of 0.5 with a content width of 80 gives X 40.
                if (sizeChanged)
                {
                    double widthMax = Width - recWidth*2;
                    double heightMax = Height - recWidth*2;
                    for (int i = 0; i < squareAreas.Count; i++)
                    {
                        squareAreas[i].X = squareAreas[i].OldRateX * widthMax;
                        squareAreas[i].Y = squareAreas[i].OldRateY * heightMax;
                        Point p = new Point() { X = squareAreas[i].X, Y = squareAreas[i].Y };
                        polygon.Points[i] = p;
                    }
                    // Records the new content box in display coordinates, matching the vertex
                    // positions just set.
                    min_x = newLeft + recWidth;
                    min_y = newTop + recWidth;
                    max_x = widthMax + min_x;
                    max_y = heightMax + min_y;
                }
            }
        }
        /// <summary>
        /// Tells a listener that the ROI's points changed, passing the bound parameter object. It
        /// does nothing when no handler is set.
        /// </summary>
        public void DoCallBack()
        {
            if (OnTheSizeChange != null)
            {
                OnTheSizeChange(this.DataContext);
            }
        }
        /// <summary>
        /// Returns true only when the point lies inside [0, ActualWidth) × [0, ActualHeight) of the
        /// parent Canvas.
        /// </summary>
        private bool JudgeBorderByPoint(Point newframePoint)
        {
            if (newframePoint.X < 0 || newframePoint.X >= (parent.ActualWidth) || newframePoint.Y < 0 || newframePoint.Y >= (parent.ActualHeight))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 初始化右方
        /// </summary>
        /// <param name="point"></param>
        /// <param name="framePoint"></param>
        /// <param name="temp"></param>
        /// <param name="tempWidth"></param>
        /// <param name="component"></param>
        private void InitRight(Point point, Point framePoint, ref double temp, ref double tempWidth, double component)
        {
            // Right edge: temp is how far the right edge moved, and the new width is the old width
            // plus temp, floored at twice the band. For example, Width 56, band 8, Left 100, grab
            // 4 and mouse 170 give temp 18 and width 74.
            temp = point.X - framePoint.X - curControl.CurPoint.X + recWidth - Width;
            tempWidth = temp + Width < recWidth * 2 ? recWidth * 2 : temp + Width;
            CPoint = originRotation.Transform(new Point(temp, 0));
            centreShiftX += CPoint.X;
            centreShiftY += CPoint.Y;
        }
        /// <summary>
        /// 初始化下方
        /// </summary>
        /// <param name="point"></param>
        /// <param name="framePoint"></param>
        /// <param name="temp"></param>
        /// <param name="tempHeight"></param>
        /// <param name="component"></param>
        private void InitBottom(Point point, Point framePoint, ref double temp, ref double tempHeight, double component)
        {
            // Bottom edge: same arithmetic as InitRight, applied to height along the y axis.
            temp = point.Y - framePoint.Y - curControl.CurPoint.Y + recWidth - Height;
            tempHeight = temp + Height < recWidth * 2 ? recWidth * 2 : temp + Height;
            CPoint = originRotation.Transform(new Point(0, temp));
            centreShiftX += CPoint.X;
            centreShiftY += CPoint.Y;
        }

        /// <summary>
        /// 初始化左方
        /// </summary>
        /// <param name="point"></param>
        /// <param name="framePoint"></param>
        /// <param name="temp"></param>
        /// <param name="tempWidth"></param>
        /// <param name="component"></param>
        private void InitLeft(Point point, Point framePoint, ref double temp, ref double tempWidth, double component)
        {
            // Left edge: temp is how far the left edge moved, and the width shrinks by it. The
            // shift keeps the right edge fixed. For example, mouse 110, Left 100 and grab 4 give
            // temp 6 and width 50, so Left moves to 106.
            temp = point.X - framePoint.X - curControl.CurPoint.X;
            tempWidth = Width - temp < recWidth * 2 ? recWidth * 2 : Width - temp;
            CPoint = originRotation.Transform(new Point(temp, 0));
            centreShiftX += CPoint.X;
            centreShiftY += CPoint.Y;
        }
        /// <summary>
        /// 初始化上方
        /// </summary>
        /// <param name="point"></param>
        /// <param name="framePoint"></param>
        /// <param name="temp"></param>
        /// <param name="tempHeight"></param>
        /// <param name="component"></param>
        private void InitTop(Point point, Point framePoint, ref double temp, ref double tempHeight, double component)
        {
            // Top edge: same arithmetic as InitLeft, applied to height.
            temp = point.Y - framePoint.Y - curControl.CurPoint.Y;
            tempHeight = Height - temp < recWidth * 2 ? recWidth * 2 : Height - temp;
            CPoint = originRotation.Transform(new Point(0, temp));
            centreShiftX += CPoint.X;
            centreShiftY += CPoint.Y;
        }
        /// <summary>
        /// Projects a corner's overshoot past each Canvas edge onto the rotated frame's axes and
        /// keeps the largest height and width overshoot seen across calls. For example, at angle 0
        /// a corner at X -5 adds 0 to the height and 5 to the width.
        /// </summary>
        private void JudgeBorderM(Point newframePoint, ref double defHMax, ref double defWMax)
        {
            double sinVal = Math.Sin(tlt.Angle * Math.PI / 180.0);
            double cosVal = Math.Cos(tlt.Angle * Math.PI / 180.0);
            double vHeight = 0;
            double vWidth = 0;
            if (newframePoint.X < 0)
            {
                vHeight = Math.Abs(newframePoint.X * sinVal);
                if (vHeight > defHMax) defHMax = vHeight;
                vWidth = Math.Abs(newframePoint.X * cosVal);
                if (vWidth > defWMax) defWMax = vWidth;
            }
            if (newframePoint.X > (parent.ActualWidth))
            {
                vHeight = Math.Abs((parent.ActualWidth - newframePoint.X) * sinVal);
                if (vHeight > defHMax) defHMax = vHeight;
                vWidth = Math.Abs((parent.ActualWidth - newframePoint.X) * cosVal);
                if (vWidth > defWMax) defWMax = vWidth;
            }
            if (newframePoint.Y < 0)
            {
                vHeight = Math.Abs(newframePoint.Y * cosVal);
                if (vHeight > defHMax) defHMax = vHeight;
                vWidth = Math.Abs(newframePoint.Y * sinVal);
                if (vWidth > defWMax) defWMax = vWidth;
            }
            if (newframePoint.Y > (parent.ActualHeight))
            {
                vHeight = Math.Abs((parent.ActualHeight - newframePoint.Y) * cosVal);
                if (vHeight > defHMax) defHMax = vHeight;
                vWidth = Math.Abs((parent.ActualHeight - newframePoint.Y) * sinVal);
                if (vWidth > defWMax) defWMax = vWidth;
            }
        }
        /// <summary>
        /// Scales the frame by how far the corner overshoots compared with the distance from the
        /// edge to the centre, which CPoint holds. For example, corner X -10, centre X 30 and
        /// content height 40 give a height cut of 10 * 40 / (2 * 40) = 5.
        /// </summary>
        private void JudgeBorderAngle(Point newframePoint, ref double defHMax, ref double defWMax)
        {
            double sinVal = Math.Sin(tlt.Angle * Math.PI / 180.0);
            double cosVal = Math.Cos(tlt.Angle * Math.PI / 180.0);
            double vHeight = 0;
            double vWidth = 0;
            if (newframePoint.X < 0)
            {
                vHeight = Math.Abs((-newframePoint.X) * (oldHeight - recWidth * 2) / (2 * (0 - newframePoint.X + CPoint.X)));
                if (vHeight > defHMax) defHMax = vHeight;
                vWidth = Math.Abs((-newframePoint.X) * (oldWeight - recWidth * 2) / (2 * (0 - newframePoint.X + CPoint.X)));
                if (vWidth > defWMax) defWMax = vWidth;
            }
            if (newframePoint.X > (parent.ActualWidth))
            {
                vHeight = Math.Abs((newframePoint.X - (parent.ActualWidth)) * (oldHeight - recWidth * 2) / (2 * (newframePoint.X - (parent.ActualWidth) + ((parent.ActualWidth) - CPoint.X))));
                if (vHeight > defHMax) defHMax = vHeight;
                vWidth = Math.Abs((newframePoint.X - (parent.ActualWidth)) * (oldWeight - recWidth * 2) / (2 * (newframePoint.X - (parent.ActualWidth) + ((parent.ActualWidth) - CPoint.X))));
                if (vWidth > defWMax) defWMax = vWidth;
            }
            if (newframePoint.Y < 0)
            {
                vHeight = Math.Abs((-newframePoint.Y) * (oldHeight - recWidth * 2) / (2 * (0 - newframePoint.Y + CPoint.Y)));
                if (vHeight > defHMax) defHMax = vHeight;
                vWidth = Math.Abs((-newframePoint.Y) * (oldWeight - recWidth * 2) / (2 * (0 - newframePoint.Y + CPoint.Y)));
                if (vWidth > defWMax) defWMax = vWidth;
            }
            if (newframePoint.Y > (parent.ActualHeight))
            {
                vHeight = Math.Abs((newframePoint.Y - (parent.ActualHeight)) * (oldHeight - recWidth * 2) / (2 * (newframePoint.Y - (parent.ActualHeight) + ((parent.ActualHeight) - CPoint.Y))));
                if (vHeight > defHMax) defHMax = vHeight;
                vWidth = Math.Abs((newframePoint.Y - (parent.ActualHeight)) * (oldWeight - recWidth * 2) / (2 * (newframePoint.Y - (parent.ActualHeight) + ((parent.ActualHeight) - CPoint.Y))));
                if (vWidth > defWMax) defWMax = vWidth;
            }
        }
        /// <summary>
        /// Rotates the point about the shape centre and, for each Canvas edge it crosses, divides
        /// the overshoot by the matching cosine or sine with the direction's sign. It keeps the
        /// largest and smallest results. Overshoots whose divisor has a magnitude below _Min are
        /// not recorded.
        /// </summary>
        private void JudgeBorder(Point newframePoint, ref double defMax, ref double defMin, string dir)
        {
            double sinVal = Math.Sin(tlt.Angle * Math.PI / 180.0);
            double cosVal = Math.Cos(tlt.Angle * Math.PI / 180.0);
            int f1 = 1;
            int f2 = 1;
            double cos = 1;
            double sin = 1;
            switch (dir)
            {
                case "Right":
                case "Left":
                    f1 = -1;
                    f2 = -1;
                    cos = cosVal;
                    sin = sinVal;
                    break;
                case "Bottom":
                case "Top":
                    f1 = 1;
                    f2 = -1;
                    cos = sinVal;
                    sin = cosVal;
                    break;
            }
            newframePoint = centreRotation.Transform(newframePoint);
            if (newframePoint.X < 0 || newframePoint.X >= (parent.ActualWidth) || newframePoint.Y < 0 || newframePoint.Y >= (parent.ActualHeight))
            {
                double vTemp = 0;
                if (newframePoint.X < 0)
                {
                    vTemp = f1 * newframePoint.X / cos;
                    if (Math.Abs(cos) > _Min)
                    {
                        if (vTemp > defMax) defMax = vTemp;
                        if (vTemp < defMin) defMin = vTemp;
                    }

                }
                if (newframePoint.X >= (parent.ActualWidth))
                {
                    vTemp = f1 * (newframePoint.X - (parent.ActualWidth)) / cos;
                    if (Math.Abs(cos) > _Min)
                    {
                        if (vTemp > defMax) defMax = vTemp;
                        if (vTemp < defMin) defMin = vTemp;
                    }

                }
                if (newframePoint.Y < 0)
                {
                    vTemp = f2 * newframePoint.Y / sin;
                    if (Math.Abs(sin) > _Min)
                    {
                        if (vTemp > defMax) defMax = vTemp;
                        if (vTemp < defMin) defMin = vTemp;
                    }

                }
                if (newframePoint.Y >= (parent.ActualHeight))
                {
                    vTemp = f2 * (newframePoint.Y - (parent.ActualHeight)) / sin;
                    if (Math.Abs(sin) > _Min)
                    {
                        if (vTemp > defMax) defMax = vTemp;
                        if (vTemp < defMin) defMin = vTemp;
                    }

                }
            }
        }
        /// <summary>
        /// Grab point inside mainGrid, recorded when the whole control is pressed. The
        /// whole-control drag subtracts it so the shape does not jump to the cursor.
        /// </summary>
        public Point CurPoint { get; set; }
        /// <summary>
        /// Scratch point shared between the drag branches and the edge helpers. The rotation branch
        /// stores the shape centre here, and JudgeBorderAngle reads it.
        /// </summary>
        Point CPoint = new Point(0, 0);
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //软触发
            if (DoDragROI(e))
            {
                return;
            }
            // Reports the selection through the containing ROIContainer when there is one, and
            // otherwise through the owner.
            if (ownerCanvas != null && ownerCanvas is ROIContainer)
            {
                ((ROIContainer)ownerCanvas).SelectionService.RoiSelected(this.DataContext);
            }
            else
            {
                owner.SelectionService.RoiSelected(this.DataContext);
            }
            this.Focus();
            // Starts a drag only if none is already running, so a second press cannot reset the
            // grab point mid-drag.
            if (!isDragging)
            {
                CurPoint = e.GetPosition(mainGrid);
                BeginDrag(this, e);
                owner.DoRoiClick(this, e);
            }
        }

        /// <summary>
        /// Rotation about the shape centre, reused on each move to convert between Canvas and
        /// unrotated coordinates.
        /// </summary>
        RotateTransform centreRotation = new RotateTransform();
        /// <summary>
        /// Rotation about (0,0), used to turn an offset in the shape's frame into a Canvas offset
        /// without any translation.
        /// </summary>
        RotateTransform originRotation = new RotateTransform();
        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ends a drag: writes the size and angle to the dependency properties, rebuilds the
            // outline from the data, and syncs the point lists.
            if (isDragging)
            {
                double scale = 1;
                if (owner != null)
                {
                    scale = owner.Radio;
                }
                isDragging = false;
                // Setting these fires their change callbacks, which set Width and Height to the
                // same values and move the rotation centre.
                TWidth = Width - recWidth * 2;
                THeight = Height - recWidth * 2;
                double left = (double)this.GetValue(Canvas.LeftProperty);
                double top = (double)this.GetValue(Canvas.TopProperty);
                TAngle = tlt.Angle;
                if (curControl != null)
                {
                    curControl.IsPressed = false;
                    if (curControl is SquareArea)
                    {
                        // Resets the bounds so PointsDataDrawE recomputes them from the data.
                        // Passing true after a vertex drag also refreshes the stored vertex
                        // fractions.
                        min_x = double.MaxValue;
                        max_x = 0;
                        min_y = double.MaxValue;
                        max_y = 0;
                        PointsDataDrawE(PolygonPoints, true);
                    }
                    else
                    {
                        FrameworkElement element = curControl as FrameworkElement;
                        string name = element.Name;
                        min_x = double.MaxValue;
                        max_x = 0;
                        min_y = double.MaxValue;
                        max_y = 0;
                        PointsDataDrawE(PolygonPoints, false);
                    }
                }
                curControl = null;
                // Set only by a vertex drag or by the whole-control move. In either case the
                // IPolygonROI point list is brought in line with _PolygonPoints and listeners are
                // notified.
                if (IsParamChanged)
                {
                    DorderixPolygonRoiParameter tempdat = this.DataContext as DorderixPolygonRoiParameter;
                    IPolygonROI tempdat2 = tempdat;
                    // Appends missing entries and replaces those that differ. Entries beyond the
                    // length of _PolygonPoints are left as they are.
                    for (int i = 0; i < tempdat._PolygonPoints.Count; i++)
                    {
                        if (tempdat2.PolygonPoints.Count < i + 1)
                        {
                            tempdat2.PolygonPoints.Add(new Point((double)(tempdat._PolygonPoints[i].x), (double)(tempdat._PolygonPoints[i].y)));
                        }
                        else
                        {
                            if (tempdat._PolygonPoints[i].x != tempdat2.PolygonPoints[i].X || tempdat._PolygonPoints[i].y != tempdat2.PolygonPoints[i].Y)
                            {
                                tempdat2.PolygonPoints[i] = new Point((double)(tempdat._PolygonPoints[i].x), (double)(tempdat._PolygonPoints[i].y));
                            }
                        }
                    }
                    DoCallBack();
                }
                // Releases the capture taken by BeginDrag so other elements get mouse input again.
                this.ReleaseMouseCapture();
            }
        }
    }
}
