/*
 * Holds the editable parameters of several region-of-interest shapes, each a RoiParameter subclass
 * whose properties write a public backing field and raise NotifyPropertyChanged when the new value
 * differs. Most classes only store geometry, a display name and a few flags. The circle classes
 * derive an angular span from StartAngle and EndAngle and turn a written span back into a new
 * EndAngle. The circle caliper derives outer and inner radii from Radius and CaliperWidth and
 * rewrites both when either radius is set. The polygon class keeps an editable Point list beside
 * its PolygonPoint list and copies between them on Init, on assignment, on first interface read,
 * on save and on paste.
 */
using System;
using System.Linq;
using System.Windows;
using Dorderix.Xml;
using System.Xml.Serialization;
using System.Xml;
using System.Windows.Media;
using VMControls.RenderInterface;
using System.Collections.ObjectModel;

namespace LanvoTo.ImageView
{
    /// <summary>
    /// Stores four independent boxes, each as an origin point, a width, a height and an angle, all
    /// starting at zero. Nothing here relates one set to another or limits any value, so negative
    /// or zero sizes are stored as given.
    /// </summary>
    public class DorderixQuadraCoverRoiParameter : RoiParameter
    {
        #region 除了数据源，绑定属性都在ROIBaseControl中重新实现
        /// <summary>
        /// The backing fields are public, so code that writes a field directly changes the value
        /// without the notification that the matching property would raise.
        /// </summary>
        public Point _OriginPointFirst = new Point(0, 0);

        public Point OriginPointFirst
        {
            get { return _OriginPointFirst; }
            set
            {
                // Because of the inequality check, assigning the same point again raises nothing.
                // Most setters in this file follow this pattern, so bindings see only real
                // changes.
                if (_OriginPointFirst != value)
                {
                    _OriginPointFirst = value;
                    NotifyPropertyChanged("OriginPointFirst");
                }
            }
        }

        public double _WidthFirst = 0;

        public double WidthFirst
        {
            get { return _WidthFirst; }
            set
            {
                if (_WidthFirst != value)
                {
                    _WidthFirst = value;
                    NotifyPropertyChanged("WidthFirst");
                }
            }
        }

        public double _HeightFirst = 0;

        public double HeightFirst
        {
            get { return _HeightFirst; }
            set
            {
                if (_HeightFirst != value)
                {
                    _HeightFirst = value;
                    NotifyPropertyChanged("HeightFirst");
                }
            }
        }

        /// <summary>
        /// Angles are stored as given: nothing here wraps them into a fixed range or converts their
        /// units.
        /// </summary>
        public double _AngleFirst = 0;

        public double AngleFirst
        {
            get { return _AngleFirst; }
            set
            {
                if (_AngleFirst != value)
                {
                    _AngleFirst = value;
                    NotifyPropertyChanged("AngleFirst");
                }
            }
        }

        public Point _OriginPointSecond = new Point(0, 0);

        public Point OriginPointSecond
        {
            get { return _OriginPointSecond; }
            set
            {
                if (_OriginPointSecond != value)
                {
                    _OriginPointSecond = value;
                    NotifyPropertyChanged("OriginPointSecond");
                }
            }
        }

        public double _WidthSecond = 0;

        public double WidthSecond
        {
            get { return _WidthSecond; }
            set
            {
                if (_WidthSecond != value)
                {
                    _WidthSecond = value;
                    NotifyPropertyChanged("WidthSecond");
                }
            }
        }

        public double _HeightSecond = 0;

        public double HeightSecond
        {
            get { return _HeightSecond; }
            set
            {
                if (_HeightSecond != value)
                {
                    _HeightSecond = value;
                    NotifyPropertyChanged("HeightSecond");
                }
            }
        }

        public double _AngleSecond = 0;

        public double AngleSecond
        {
            get { return _AngleSecond; }
            set
            {
                if (_AngleSecond != value)
                {
                    _AngleSecond = value;
                    NotifyPropertyChanged("AngleSecond");
                }
            }
        }

        public Point _OriginPointThird = new Point(0, 0);

        public Point OriginPointThird
        {
            get { return _OriginPointThird; }
            set
            {
                if (_OriginPointThird != value)
                {
                    _OriginPointThird = value;
                    NotifyPropertyChanged("OriginPointThird");
                }
            }
        }

        public double _WidthThird = 0;

        public double WidthThird
        {
            get { return _WidthThird; }
            set
            {
                if (_WidthThird != value)
                {
                    _WidthThird = value;
                    NotifyPropertyChanged("WidthThird");
                }
            }
        }

        public double _HeightThird = 0;

        public double HeightThird
        {
            get { return _HeightThird; }
            set
            {
                if (_HeightThird != value)
                {
                    _HeightThird = value;
                    NotifyPropertyChanged("HeightThird");
                }
            }
        }

        public double _AngleThird = 0;

        public double AngleThird
        {
            get { return _AngleThird; }
            set
            {
                if (_AngleThird != value)
                {
                    _AngleThird = value;
                    NotifyPropertyChanged("AngleThird");
                }
            }
        }

        public Point _OriginPointFourth = new Point(0, 0);

        public Point OriginPointFourth
        {
            get { return _OriginPointFourth; }
            set
            {
                if (_OriginPointFourth != value)
                {
                    _OriginPointFourth = value;
                    NotifyPropertyChanged("OriginPointFourth");
                }
            }
        }

        public double _WidthFourth = 0;

        public double WidthFourth
        {
            get { return _WidthFourth; }
            set
            {
                if (_WidthFourth != value)
                {
                    _WidthFourth = value;
                    NotifyPropertyChanged("WidthFourth");
                }
            }
        }

        public double _HeightFourth = 0;

        public double HeightFourth
        {
            get { return _HeightFourth; }
            set
            {
                if (_HeightFourth != value)
                {
                    _HeightFourth = value;
                    NotifyPropertyChanged("HeightFourth");
                }
            }
        }

        public double _AngleFourth = 0;

        public double AngleFourth
        {
            get { return _AngleFourth; }
            set
            {
                if (_AngleFourth != value)
                {
                    _AngleFourth = value;
                    NotifyPropertyChanged("AngleFourth");
                }
            }
        }

        /// <summary>
        /// Name has no change check and no notification, so a rename is stored silently and
        /// bindings are not told of it.
        /// </summary>
        private string _Name = "四矩形";
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        /// <summary>
        /// Sign is a nullable bool that starts as true. The != test treats null as its own value,
        /// so moving between true, false and null always notifies.
        /// </summary>
        public bool? _Sign = true;

        public bool? Sign
        {
            get { return _Sign; }
            set
            {
                if (_Sign != value)
                {
                    _Sign = value;
                    NotifyPropertyChanged("Sign");
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Keeps an ordered path of PolygonPoint entries plus the entry currently selected. SelectItem
    /// is compared by reference and is not checked to be a member of PathPoints.
    /// </summary>
    public class DorderixPolylineRoiParameter : RoiParameter
    {
        #region 除了数据源，绑定属性都在ROIBaseControl中重新实现
        public ObservableCollection<PolygonPoint> _PathPoints = new ObservableCollection<PolygonPoint>();

        public ObservableCollection<PolygonPoint> PathPoints
        {
            get { return _PathPoints; }
            set
            {
                // Only replacing the whole collection raises PathPoints. Adding, removing or
                // moving entries is reported only by the ObservableCollection's own
                // collection-changed events.
                if (_PathPoints != value)
                {
                    _PathPoints = value;
                    NotifyPropertyChanged("PathPoints");
                }
            }
        }

        private string _Name = "轨迹";
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        /// <summary>
        /// Starts as null, so nothing is selected until a value is assigned.
        /// </summary>
        private PolygonPoint _SelectItem = null;

        public PolygonPoint SelectItem
        {
            get { return _SelectItem; }
            set
            {
                if (_SelectItem != value)
                {
                    _SelectItem = value;
                    NotifyPropertyChanged("SelectItem");
                }
            }
        }
        #endregion

    }

    /// <summary>
    /// Keeps the stored vertices as PolygonPoint entries in _PolygonPoints and a parallel list of
    /// Point values in editedPoints. The IPolygonROI view and PastROI work on editedPoints. The two
    /// lists are separate objects, so an edit to one shows in the other only after one of the copy
    /// steps below runs.
    /// </summary>
    public class DorderixPolygonRoiParameter : RoiParameter, IPolygonROI
    {
        public ObservableCollection<PolygonPoint> _PolygonPoints = new ObservableCollection<PolygonPoint>();

        /// <summary>
        /// Starts empty. It is filled from _PolygonPoints by Init, by the PolygonPoints setter, or
        /// lazily by the first read through IPolygonROI.PolygonPoints.
        /// </summary>
        private ObservableCollection<Point> editedPoints = new ObservableCollection<Point>();

        public override Dorderix.Xml.BaseNode Init(System.Xml.XmlNode node)
        {
            // The base call runs first, so the copy below is built from whatever _PolygonPoints
            // holds once base.Init has returned.
            base.Init(node);
            // editedPoints is a separate list of Point values. Edits to it reach _PolygonPoints only in
            // BeforSaveBaseNode.
            editedPoints = new ObservableCollection<Point>(_PolygonPoints.Select(p => new Point(p.x, p.y)));
            // Returns this same instance, typed as a BaseNode, with both lists already set.
            return this;
        }

        /// <summary>
        /// Before saving, the edited Point list is copied back into the serialized PolygonPoint
        /// list. Existing entries are updated in place, and extra ones are appended. Entries past
        /// editedPoints' length are removed.
        /// </summary>
        protected override void BeforSaveBaseNode()
        {
            base.BeforSaveBaseNode();
            // An empty editedPoints leaves the stored points untouched.
            if (editedPoints.Count > 0)
            {
                // For example, three edited points against five stored ones update stored entries
                // 0 to 2 in place, and the while loop then drops entries 3 and 4. The same three
                // points against one stored entry update entry 0 and append two new ones.
                for (int i = 0; i < editedPoints.Count; i++)
                {
                    // i + 1 is the count needed to hold index i, so this branch runs exactly when
                    // stored index i does not exist yet.
                    if (_PolygonPoints.Count < (i + 1))
                    {
                        // New entries are set through the lower-case x and y members, while
                        // existing entries are updated through X and Y. On both paths the double
                        // coordinates are narrowed to float.
                        _PolygonPoints.Add(new PolygonPoint { x = (float)editedPoints[i].X, y = (float)editedPoints[i].Y });
                    }
                    else
                    {
                        //存在直接更新
                        _PolygonPoints[i].X = (float)editedPoints[i].X;
                        _PolygonPoints[i].Y = (float)editedPoints[i].Y;
                    }
                }
                // Entries are removed from the end, so the kept entries keep their indices and the
                // list ends with exactly editedPoints.Count items.
                while (_PolygonPoints.Count > editedPoints.Count)
                {
                    _PolygonPoints.RemoveAt(_PolygonPoints.Count - 1);
                }
            }
        }

        #region IPolygonROI成员
        //这个类里面没有用到 在控件里面绑定 PolygonPoints 数据到 PolygonControl
        public ObservableCollection<PolygonPoint> PolygonPoints
        {
            get { return _PolygonPoints; }
            set
            {
                // The comparison is by reference. Handing back the same collection object does
                // nothing, and editedPoints is not rebuilt in that case.
                if (_PolygonPoints != value)
                {
                    _PolygonPoints = value;
                    // A new edited copy, not a cleared one: a copy made by Clone shares the old list with its source.
                    editedPoints = new ObservableCollection<Point>(_PolygonPoints.Select(p => new Point(p.x, p.y)));
                    NotifyPropertyChanged("PolygonPoints");
                }
            }
        }
        #endregion

        #region IRoi成员

        private string _Name = "多边形";
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public bool? _Sign = true;

        public bool? Sign
        {
            get { return _Sign; }
            set
            {
                if (_Sign != value)
                {
                    _Sign = value;
                    NotifyPropertyChanged("Sign");
                }
            }
        }
        #endregion
        #region IPolygonROI成员

        /// <summary>
        /// Shares its name with the public PolygonPoints property but yields Point values, not
        /// PolygonPoint. Callers reach it only through an IPolygonROI reference.
        /// </summary>
        ObservableCollection<Point> IPolygonROI.PolygonPoints
        {
            get
            {
                // Lazy fill: while editedPoints is empty and stored points exist, each stored
                // point is appended once, so the first read returns a full copy. Once editedPoints
                // holds any point, it is returned as it is, even if its count differs from
                // _PolygonPoints.
                if (editedPoints.Count == 0 && _PolygonPoints.Count > 0)
                {
                    for (int i = 0; i < _PolygonPoints.Count; i++)
                    {
                        if (editedPoints.Count < (i + 1))
                        {
                            editedPoints.Add(new Point { X = _PolygonPoints[i].X, Y = _PolygonPoints[i].Y });
                        }
                    }
                }
                return editedPoints;
            }
            set
            {
                if (editedPoints != value)
                {
                    // The assigned collection is kept by reference and not copied. Later edits by
                    // the caller therefore land directly in editedPoints, and BeforSaveBaseNode
                    // later copies them into _PolygonPoints.
                    editedPoints = value;
                }
            }
        }
        #endregion
        /// <summary>
        /// This moves every point so that the bounding-box centre lands on center. It uses Min and
        /// Max, so it throws InvalidOperationException when editedPoints is empty.
        /// </summary>
        public override void PastROI(Point center)
        {
            double minX = editedPoints.Min(p => p.X);
            double minY = editedPoints.Min(p => p.Y);
            double maxX = editedPoints.Max(p => p.X);
            double maxY = editedPoints.Max(p => p.Y);
            // Take the points (0,0), (10,0) and (10,20). The box spans x 0..10 and y 0..20, so
            // tcenter is (5,10). Pasting at (50,50) gives movec (45,40), and the points become
            // (45,40), (55,40) and (55,60).
            Point tcenter = new Point(minX + (maxX - minX) / 2, minY + (maxY - minY) / 2);
            Vector movec = center - tcenter;
            for (int i = 0; i < editedPoints.Count; i++)
            {
                // Point is a struct, so each entry is replaced with a new value rather than
                // changed in place. Writing through the indexer makes the collection raise a
                // replace event for every point.
                editedPoints[i] = new Point(editedPoints[i].X + movec.X, editedPoints[i].Y + movec.Y);
                // The drawn vertices move with it.
                if (i < _PolygonPoints.Count)
                {
                    // Only indices present in both lists are synced here. Extra edited points are
                    // appended to _PolygonPoints later, by BeforSaveBaseNode.
                    _PolygonPoints[i].X = (float)editedPoints[i].X;
                    _PolygonPoints[i].Y = (float)editedPoints[i].Y;
                }
            }
        }
    }

    /// <summary>
    /// A cover circle that can sweep either way. ClockWise decides how the span from StartAngle to
    /// EndAngle is measured and which way a written span rotates. Radius and MinRadius are
    /// overridden without the base's coupling, so MinRadius may be set above Radius.
    /// </summary>
    public class DorderixCoverCircleRoiParameter2 : DorderixCoverCircleRoiParameter
    {

        /// <summary>
        /// Starts as Clockwise, which gives the same span arithmetic as the base class until it is
        /// changed.
        /// </summary>
        public SweepDirection _ClockWise = SweepDirection.Clockwise;

        public SweepDirection ClockWise
        {
            get { return _ClockWise; }
            set
            {
                if (_ClockWise != value)
                {
                    _ClockWise = value;
                    NotifyPropertyChanged("ClockWise");
                }
            }
        }

        /// <summary>
        /// Unlike the base Radius, setting a value below MinRadius leaves MinRadius unchanged.
        /// </summary>
        public override double Radius
        {
            get
            {
                return _Radius;
            }
            set
            {
                if (_Radius != value)
                {
                    _Radius = value;
                    NotifyPropertyChanged("Radius");
                }
            }
        }
        /// <summary>
        /// Unlike the base MinRadius, a value above Radius is stored as given and is not clamped to
        /// Radius.
        /// </summary>
        public override double MinRadius
        {
            get
            {
                return _MinRadius;
            }
            set
            {
                if (_MinRadius != value)
                {
                    _MinRadius = value;
                    NotifyPropertyChanged("MinRadius");
                }
            }
        }

        //角度范围 0~359.9
        public override double AngleRange
        {
            // Every read recomputes the span and also writes it into the _AngleRange cache, which
            // the setter then compares against.
            get
            {
                //计算起始角度和终止角度的夹角

                //转换成弧度
                double s = this.StartAngle * 2 * Math.PI / 360;
                double e = this.EndAngle * 2 * Math.PI / 360;
                //转换成单位向量
                Vector startVector = new Vector(Math.Cos(s), Math.Sin(s));
                Vector endVector = new Vector(Math.Cos(e), Math.Sin(e));
                //求夹角
                double temp = Vector.AngleBetween(endVector, startVector);
                if (ClockWise == SweepDirection.Clockwise)
                    _AngleRange = 360 - (temp < 0 ? 360 + temp : temp);
                else
                {
                    _AngleRange = temp <= 0 ? 360 + temp : temp;
                }

                return _AngleRange;
            }
            set
            {
                // The comparison is with the cache left by the last getter read. The setter never
                // stores value itself: it moves EndAngle and notifies, so the next read recomputes
                // the span.
                if (_AngleRange != value)
                {
                    //根据角度范围，沿着顺/逆时针旋转
                    RotateTransform rotate = new RotateTransform();
                    rotate.Angle = value;
                    //转换成弧度
                    double s = this.StartAngle * 2 * Math.PI / 360;
                    Point startPoint = new Point(Math.Cos(s), Math.Sin(s));

                    Point endPoint;
                    if (ClockWise == SweepDirection.Clockwise)
                    {
                        // RotateTransform turns (1,0) by +value degrees toward +Y. With StartAngle
                        // 30 and span 90 the point lands at 120 degrees, so EndAngle becomes 120.
                        endPoint = rotate.Transform(startPoint);
                    }
                    else
                    {
                        // Inverse rotates by -value. With StartAngle 0 and span 90 the point lands
                        // at (0,-1), so EndAngle becomes -90, and the counter-clockwise getter
                        // turns that back into a span of 90.
                        endPoint = rotate.Inverse.Transform(startPoint);
                    }
                    // Atan2 gives the new end in degrees between -180 and 180. A clockwise span of
                    // 300 from start 30 therefore stores EndAngle -30 rather than 330.
                    double temp = Math.Atan2(endPoint.Y, endPoint.X) * 180 / Math.PI;
                    // A span of 0 or 360 lands back on the start, within rounding error. Snapping
                    // to StartAngle exactly makes the getter report 360 instead of a tiny span.
                    if (Math.Abs(temp - StartAngle) < 0.0009)
                        EndAngle = StartAngle;
                    else
                        EndAngle = temp;
                    NotifyPropertyChanged("AngleRange");
                }
            }
        }
    }
    

    /// <summary>
    /// A circle with a centre, an outer Radius, an inner MinRadius kept at or below Radius, and a
    /// sector from StartAngle to EndAngle measured only clockwise. BeginAngle moves the start while
    /// keeping the span. PastROI moves only the centre and keeps the radii and angles.
    /// </summary>
    public class DorderixCoverCircleRoiParameter : RoiParameter, ICircleROI
    {
        public double _StartAngle = 0;
        public double StartAngle
        {
            get { return _StartAngle; }
            set
            {
                if (_StartAngle != value)
                {
                    _StartAngle = value;
                    NotifyPropertyChanged("StartAngle");
                    // AngleRange and BeginAngle are both derived from the start angle, so they are
                    // announced together with it.
                    NotifyPropertyChanged("AngleRange");
                    NotifyPropertyChanged("BeginAngle");
                }
            }
        }
        public double _EndAngle = 0;
        public double EndAngle
        {
            get { return _EndAngle; }
            set
            {
                if (_EndAngle != value)
                {
                    _EndAngle = value;
                    NotifyPropertyChanged("EndAngle");
                    // Moving the end changes the derived span, so AngleRange is announced with it.
                    // BeginAngle is announced as well.
                    NotifyPropertyChanged("AngleRange");
                    NotifyPropertyChanged("BeginAngle");

                }
            }
        }

        /// <summary>
        /// A cache only. The getter rewrites it on every read and the setter compares against it,
        /// so it is only as current as the last read of AngleRange.
        /// </summary>
        protected double _AngleRange;
        public virtual double AngleRange
        {
            get
            {
                //计算起始角度和终止角度的夹角

                //转换成弧度
                double s = this.StartAngle * 2 * Math.PI / 360;
                double e = this.EndAngle * 2 * Math.PI / 360;
                //转换成单位向量
                Vector startVector = new Vector(Math.Cos(s), Math.Sin(s));
                Vector endVector = new Vector(Math.Cos(e), Math.Sin(e));
                //求夹角
                double temp = Vector.AngleBetween(endVector, startVector);
                _AngleRange = 360 - (temp < 0 ? 360 + temp : temp);

                return _AngleRange;

            }
            set
            {
                if (_AngleRange != value)
                {
                    //根据角度范围，沿着顺时针旋转
                    RotateTransform rotate = new RotateTransform();
                    rotate.Angle = value;
                    //转换成弧度
                    double s = this.StartAngle * 2 * Math.PI / 360;
                    Point startPoint = new Point(Math.Cos(s), Math.Sin(s));

                    // The base class always rotates clockwise. With start 0 and span 270 the point
                    // lands at (0,-1), so EndAngle becomes -90, which the getter reads back as
                    // 270.
                    Point endPoint = rotate.Transform(startPoint);
                    double temp = Math.Atan2(endPoint.Y, endPoint.X) * 180 / Math.PI;
                    if (Math.Abs(temp - StartAngle) < 0.0009)
                        EndAngle = StartAngle;
                    else
                        EndAngle = temp;
                    NotifyPropertyChanged("AngleRange");
                }
            }
        }

        /// <summary>
        /// Reading returns the start angle. Writing moves the start while keeping the current span,
        /// so the end angle moves with it.
        /// </summary>
        public double BeginAngle
        {
            get { return _StartAngle; }
            set
            {
                //起始角度
                double temp = AngleRange;
                StartAngle = value;
                // Refreshes the cache to the span under the new start. Without this, the cache
                // would still hold the old span, equal to temp, and the assignment on the next
                // line would be skipped as unchanged.
                _AngleRange = AngleRange;
                //起始角度变了的话绘制的终止位置也变了。接着重绘获得终止角度
                AngleRange = temp;
            }
        }
        public Point _CenterPoint = new Point(0, 0);
        public Point CenterPoint
        {
            get { return _CenterPoint; }
            set
            {
                if (_CenterPoint != value)
                {
                    _CenterPoint = value;
                    NotifyPropertyChanged("CenterPoint");
                    NotifyPropertyChanged("CenterX");
                    NotifyPropertyChanged("CenterY");
                }
            }
        }
        public double CenterX
        {
            get { return CenterPoint.X; }
            set
            {
                // Rebuilds CenterPoint with the new X. The CenterPoint setter already raises
                // CenterX when the point changes, and this line raises it once more even when
                // nothing changed.
                CenterPoint = new Point(value, CenterPoint.Y);
                NotifyPropertyChanged("CenterX");
            }
        }

        public double CenterY
        {
            get { return CenterPoint.Y; }
            set
            {
                // Mirrors CenterX for the Y coordinate. CenterY is raised here even when the value
                // is unchanged.
                CenterPoint = new Point(CenterPoint.X, value);
                NotifyPropertyChanged("CenterY");
            }
        }
        public double _Radius = 0;
        public virtual double Radius
        {
            get
            {
                return _Radius;
            }
            set
            {
                if (_Radius != value)
                {
                    // Keeps MinRadius at or below the new outer radius. Shrinking Radius from 50
                    // to 30 with MinRadius at 40 first lowers MinRadius to 30. The MinRadius
                    // setter clamps against _Radius, which still holds the old 50 at that point,
                    // so 30 is stored without being clamped.
                    if (_MinRadius > value)
                    {
                        MinRadius = value;
                    }
                    _Radius = value;
                    NotifyPropertyChanged("Radius");
                }
            }
        }
        public double _MinRadius = 0;
        public virtual double MinRadius
        {
            get
            {
                return _MinRadius;
            }
            set
            {
                if (_MinRadius != value)
                {
                    // Clamps to the current radius: with Radius at 40, a request for 50 stores 40.
                    // The change check looks at the requested value, so the clamped result is
                    // stored and notified even when it equals the old value.
                    if (value > _Radius)
                    {
                        _MinRadius = _Radius;
                    }
                    else
                    {
                        _MinRadius = value;
                    }
                    NotifyPropertyChanged("MinRadius");
                }
            }
        }

        private string _Name = "Circle";
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public bool? _Sign = true;

        public bool? Sign
        {
            get { return _Sign; }
            set
            {
                if (_Sign != value)
                {
                    _Sign = value;
                    NotifyPropertyChanged("Sign");
                }
            }
        }

        /// <summary>
        /// 粘贴的时候给中心重新赋值
        /// </summary>
        /// <param name="center"></param>
        public override void PastROI(Point center)
        {
            CenterPoint = center;
        }
    }

    /// <summary>
    /// Arc parameters that use the same two-way span logic as DorderixCoverCircleRoiParameter2.
    /// Here the direction flag is a private field, and the display name is set in the constructor.
    /// The radius overrides drop the base coupling between Radius and MinRadius.
    /// </summary>
    public class DorderixCircleArcRoiParameter : DorderixCoverCircleRoiParameter
    {
        private SweepDirection _ClockWise = SweepDirection.Clockwise;

        public DorderixCircleArcRoiParameter()
        {
            // Writes the inherited Name, so the arc's label replaces the base default before any
            // caller receives the object.
            this.Name = "圆弧形";
        }
        public SweepDirection ClockWise
        {
            get { return _ClockWise; }
            set
            {
                if (_ClockWise != value)
                {
                    _ClockWise = value;
                    NotifyPropertyChanged("ClockWise");
                }
            }
        }

        public override double Radius
        {
            get
            {
                return _Radius;
            }
            set
            {
                if (_Radius != value)
                {
                    _Radius = value;
                    NotifyPropertyChanged("Radius");
                }
            }
        }
        public override double MinRadius
        {
            get
            {
                return _MinRadius;
            }
            set
            {
                if (_MinRadius != value)
                {
                    _MinRadius = value;
                    NotifyPropertyChanged("MinRadius");
                }
            }
        }

        //角度范围 0~359.9
        public override double AngleRange
        {
            get
            {

                //计算起始角度和终止角度的夹角

                //转换成弧度
                double s = this.StartAngle * 2 * Math.PI / 360;
                double e = this.EndAngle * 2 * Math.PI / 360;
                //转换成单位向量
                Vector startVector = new Vector(Math.Cos(s), Math.Sin(s));
                Vector endVector = new Vector(Math.Cos(e), Math.Sin(e));
                //求夹角
                double temp = Vector.AngleBetween(endVector, startVector);
                // Counter-clockwise example: start 0 and end 270 give AngleBetween +90, which is
                // kept as a span of 90. The clockwise reading of the same pair is 360-90=270.
                if (ClockWise == SweepDirection.Clockwise)
                    _AngleRange = 360 - (temp < 0 ? 360 + temp : temp);
                else
                {
                    _AngleRange = temp <= 0 ? 360 + temp : temp;
                }

                return _AngleRange;

            }
            set
            {
                if (_AngleRange != value)
                {
                    //根据角度范围，沿着顺/逆时针旋转
                    RotateTransform rotate = new RotateTransform();
                    rotate.Angle = value;
                    //转换成弧度
                    double s = this.StartAngle * 2 * Math.PI / 360;
                    Point startPoint = new Point(Math.Cos(s), Math.Sin(s));

                    Point endPoint;
                    if (ClockWise == SweepDirection.Clockwise)
                    {
                        endPoint = rotate.Transform(startPoint);
                    }
                    else
                    {
                        endPoint = rotate.Inverse.Transform(startPoint);
                    }
                    // The end angle always comes out between -180 and 180. Spans near 0 or 360 are
                    // snapped to StartAngle by the test below.
                    double temp = Math.Atan2(endPoint.Y, endPoint.X) * 180 / Math.PI;
                    if (Math.Abs(temp - StartAngle) < 0.0009)
                        EndAngle = StartAngle;
                    else
                        EndAngle = temp;
                    NotifyPropertyChanged("AngleRange");
                }
            }
        }
    }

    /// <summary>
    /// A single point carrying an integer Index and an IsMoved flag. Index starts at 0 and is not
    /// checked here for range or uniqueness.
    /// </summary>
    public class DorderixIndexPointRoiParameter : RoiParameter
    {
        #region 除了数据源，绑定属性都在ROIBaseControl中重新实现

        private string _Name = "有序点";
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public Point _centerpoint = new Point(0, 0);
        public Point CenterPoint
        {
            get { return _centerpoint; }
            set
            {
                if (_centerpoint != value)
                {
                    _centerpoint = value;
                    NotifyPropertyChanged("CenterPoint");
                }
            }
        }

        public int index = 0;
        public int Index
        {
            get { return index; }
            set
            {
                if (index != value)
                {
                    index = value;
                    NotifyPropertyChanged("Index");
                }
            }
        }

        /// <summary>
        /// Public field, starting false. Writing it directly skips the IsMoved notification.
        /// </summary>
        public bool isMoved = false;

        public bool IsMoved
        {
            get { return isMoved; }
            set
            {
                if (isMoved != value)
                {
                    isMoved = value;
                    NotifyPropertyChanged("IsMoved");
                }
            }
        }
        #endregion
    }


    /// <summary>
    /// A box given by an origin, a width, a height, a rotation Angle and an X skew angle, plus a
    /// group name, a ROIState and a sub-label. Every value is stored as given, with no range check.
    /// </summary>
    public class DorderixPasterParameter : RoiParameter
    {
        public Point _OriginPoint = new Point(0, 0);

        public Point OriginPoint
        {
            get { return _OriginPoint; }
            set
            {
                if (_OriginPoint != value)
                {
                    _OriginPoint = value;
                    NotifyPropertyChanged("OriginPoint");
                }
            }
        }

        public double _width = 0;

        public double Width
        {
            get { return _width; }
            set
            {
                if (_width != value)
                {
                    _width = value;
                    NotifyPropertyChanged("Width");
                }
            }
        }

        public double _height = 0;


        public double Height
        {
            get { return _height; }
            set
            {
                if (_height != value)
                {
                    _height = value;
                    NotifyPropertyChanged("Height");
                }
            }
        }

        private string _Name = "贴片";
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        public double _Angle = 0;
        public double Angle
        {
            get { return _Angle; }
            set
            {
                if (_Angle != value)
                {
                    _Angle = value;
                    NotifyPropertyChanged("Angle");
                }
            }
        }

        public double _SkewAngleX = 0;
        public double SkewAngleX
        {
            get { return _SkewAngleX; }
            set
            {
                if (_SkewAngleX != value)
                {
                    _SkewAngleX = value;
                    NotifyPropertyChanged("SkewAngleX");
                }
            }
        }

        private string _GroupName = "";

        public string GroupName
        {
            get { return _GroupName; }
            set
            {
                if (_GroupName != value)
                {
                    _GroupName = value;
                    NotifyPropertyChanged("GroupName");
                }
            }
        }

        /// <summary>
        /// Starts as the default value of ROIState, because no initializer is given.
        /// </summary>
        private ROIState _State;
        public ROIState State
        {
            get { return _State; }
            set
            {
                if (_State != value)
                {
                    _State = value;
                    NotifyPropertyChanged("State");
                }
            }
        }

        /// <summary>
        /// 子区域名字，在ROI右下角显示
        /// </summary>
        protected string _SubContent;
        public virtual string SubContent
        {
            get { return _SubContent; }
            set
            {
                if (_SubContent != value)
                {
                    _SubContent = value;
                    NotifyPropertyChanged("SubContent");
                }
            }
        }
    }

    #region 卡尺

    /// <summary>
    /// 直线卡尺参数
    /// </summary>
    public class DorderixLineCaliperRoiParameter : RoiParameter
    {
        #region 除了数据源，绑定属性都在ROIBaseControl中重新实现
        public string Name { get; set; } = "直线卡尺";
        public Point _StartPoint = new Point(0, 0);

        public Point StartPoint
        {
            get { return _StartPoint; }
            set
            {
                if (_StartPoint != value)
                {
                    _StartPoint = value;
                    // The X and Y wrappers read from StartPoint, so a point change announces them
                    // as well.
                    NotifyPropertyChanged("StartPoint");
                    NotifyPropertyChanged("StartPointX");
                    NotifyPropertyChanged("StartPointY");
                }
            }
        }

        public double StartPointX
        {
            get { return StartPoint.X; }
            set
            {
                // Rebuilds StartPoint with the new X. StartPointX is raised again here even when
                // the point did not change.
                StartPoint = new Point(value, StartPoint.Y);
                NotifyPropertyChanged("StartPointX");
            }
        }

        public double StartPointY
        {
            get { return StartPoint.Y; }
            set
            {
                StartPoint = new Point(StartPoint.X, value);
                NotifyPropertyChanged("StartPointY");
            }
        }

        public Point _EndPoint = new Point(0, 0);

        public Point EndPoint
        {
            get { return _EndPoint; }
            set
            {
                if (_EndPoint != value)
                {
                    _EndPoint = value;
                    NotifyPropertyChanged("EndPoint");
                    NotifyPropertyChanged("EndPointX");
                    NotifyPropertyChanged("EndPointY");
                }
            }
        }

        public double EndPointX
        {
            get { return EndPoint.X; }
            set
            {
                // Same pattern as StartPointX. Only the X component is replaced, and Y is kept
                // from the current EndPoint.
                EndPoint = new Point(value, EndPoint.Y);
                NotifyPropertyChanged("EndPointX");
            }
        }

        public double EndPointY
        {
            get { return EndPoint.Y; }
            set
            {
                EndPoint = new Point(EndPoint.X, value);
                NotifyPropertyChanged("EndPointY");
            }
        }
        //卡尺个数
        public uint _CaliperNum = 6;

        public uint CaliperNum
        {
            get { return _CaliperNum; }
            set
            {
                if (_CaliperNum != value)
                {
                    _CaliperNum = value;
                    NotifyPropertyChanged("CaliperNum");
                }
            }
        }

        //卡尺长度
        public double _CaliperWidth = 20;

        public double CaliperWidth
        {
            get { return _CaliperWidth; }
            set
            {
                if (_CaliperWidth != value)
                {
                    _CaliperWidth = value;
                    NotifyPropertyChanged("CaliperWidth");
                }
            }
        }
        //卡尺宽度
        public double _CaliperHeight = 200;

        public double CaliperHeight
        {
            get { return _CaliperHeight; }
            set
            {
                if (_CaliperHeight != value)
                {
                    _CaliperHeight = value;
                    NotifyPropertyChanged("CaliperHeight");
                }
            }
        }
        //旋转角度
        public double _CaliperRotateAngle = 0;

        public double CaliperRotateAngle
        {
            get { return _CaliperRotateAngle; }
            set
            {
                if (_CaliperRotateAngle != value)
                {
                    _CaliperRotateAngle = value;
                    NotifyPropertyChanged("CaliperRotateAngle");
                }
            }
        }

        #endregion

    }

    /// <summary>
    /// 圆卡尺
    /// </summary>
    public class DorderixCircleCaliperRoiParameter : DorderixCoverCircleRoiParameter
    {
        #region 除了数据源，绑定属性都在ROIBaseControl中重新实现
        /// <summary>
        /// This Name is a separate property that hides the inherited Name. Reading Name through a
        /// DorderixCoverCircleRoiParameter reference therefore returns the base value, not this
        /// one.
        /// </summary>
        public string Name { get; set; } = "圆卡尺";
        //卡尺个数
        public uint _CaliperNum = 30;

        public uint CaliperNum
        {
            get { return _CaliperNum; }
            set
            {
                if (_CaliperNum != value)
                {
                    _CaliperNum = value;
                    NotifyPropertyChanged("CaliperNum");
                }
            }
        }

        //卡尺长度
        public double _CaliperWidth = 20;

        public double CaliperWidth
        {
            get { return _CaliperWidth; }
            set
            {
                if (_CaliperWidth != value)
                {
                    _CaliperWidth = value;
                    NotifyPropertyChanged("CaliperWidth");
                    // MaxRadius and MinRadius are computed from CaliperWidth, so a change in width
                    // announces both.
                    NotifyPropertyChanged("MaxRadius");
                    NotifyPropertyChanged("MinRadius");
                }
            }
        }
        //卡尺宽度
        public double _CaliperHeight = 10;

        public double CaliperHeight
        {
            get { return _CaliperHeight; }
            set
            {
                if (_CaliperHeight != value)
                {
                    _CaliperHeight = value;
                    NotifyPropertyChanged("CaliperHeight");
                }
            }
        }

        /// <summary>
        /// This Angle is separate from StartAngle and EndAngle, and nothing here links them.
        /// </summary>
        public double _Angle = 0;

        public double Angle
        {
            get { return _Angle; }
            set
            {
                if (_Angle != value)
                {
                    _Angle = value;
                    NotifyPropertyChanged("Angle");
                }
            }
        }
        #endregion

        #region 圆卡尺 属性方法扩展
        //override实现radius传递
        public override double Radius
        {
            get { return _Radius; }
            set
            {
                if (_Radius != value)
                {
                    _Radius = value;
                    NotifyPropertyChanged("Radius");
                    NotifyPropertyChanged("MaxRadius");
                    NotifyPropertyChanged("MinRadius");
                }
            }
        }
        public double MaxRadius
        {
            get
            {
                // Rounded to a whole number with Math.Round's default round-half-to-even rule, and
                // raised to 1 when zero or below. Radius 100 with width 20 gives 110. Radius 2.5
                // with width 0 gives 2.
                var max = Math.Round(_Radius + _CaliperWidth / 2, 0);
                return max <= 0 ? 1 : max;
            }
            set
            {
                //增加标识位 防止vm层通知ui误刷新
                if (MaxRadius != value)
                {
                    // Keeps MinRadius fixed and rebuilds the band from MinRadius up to the new
                    // outer edge. From Radius 100 and width 20 (inner edge 90), setting 130 gives
                    // width 40 and Radius 110. A request of 80 is raised to 90, which gives width
                    // 0 and Radius 90.
                    var max = value;
                    if (max < MinRadius)
                        max = MinRadius;
                    var width = max - MinRadius;
                    var radius = (max + MinRadius) / 2;
                    _CaliperWidth = width < 0 ? 0 : width;
                    _Radius = radius;
                    // The fields are written directly, so the Radius and CaliperWidth setters and
                    // their extra notifications do not run. IsLimitFlag is false only while these
                    // two notifications are raised, and each change of the flag is announced too.
                    // MaxRadius and MinRadius are not announced here.
                    IsLimitFlag = false;
                    NotifyPropertyChanged("CaliperWidth");
                    NotifyPropertyChanged("Radius");
                    IsLimitFlag = true;
                }
            }
        }
        //override实现minradius
        public override double MinRadius
        {
            get
            {
                // Same rounding as MaxRadius. Radius 100 with width 20 gives 90, and any result of
                // zero or below becomes 1.
                var min = Math.Round(_Radius - CaliperWidth / 2, 0);
                return min <= 0 ? 1 : min;
            }
            set
            {
                //增加标识位 防止vm层通知ui误刷新
                if (MinRadius != value)
                {
                    // Keeps MaxRadius fixed. Because the change check uses the rounded getter, a
                    // request of 90.4 while MinRadius reads 90 still runs: it gives width 19.6 and
                    // Radius 100.2, and MinRadius then reads back as 90 again.
                    var min = value;
                    // An inner edge above the outer one is lowered to it. From an outer edge of
                    // 110, a request of 120 gives width 0 and Radius 110.
                    if (min > MaxRadius)
                        min = MaxRadius;
                    var width = MaxRadius - min;
                    var radius = (min + MaxRadius) / 2;
                    _CaliperWidth = width < 0 ? 0 : width;
                    _Radius = radius;
                    IsLimitFlag = false;
                    NotifyPropertyChanged("CaliperWidth");
                    NotifyPropertyChanged("Radius");
                    IsLimitFlag = true;
                }
            }
        }

        /// <summary>
        /// Starts true, and MaxRadius and MinRadius set it to false only while they raise their own
        /// notifications.
        /// </summary>
        private bool _IsLimitFlag = true;
        public bool IsLimitFlag
        {
            get { return _IsLimitFlag; }
            set
            {
                if (_IsLimitFlag != value)
                {
                    _IsLimitFlag = value;
                    NotifyPropertyChanged("IsLimitFlag");
                }
            }
        }
        #endregion
    }

    #endregion

    #region 十字形
    /// <summary>
    /// 十字形
    /// </summary>
    public class DorderixCruciformRoiParameter : RoiParameter
    {
        #region 除了数据源，绑定属性都在ROIBaseControl中重新实现
        public string Name { get; set; } = "十字形";
        //角度
        public double _Angle;

        public double Angle
        {
            get { return _Angle; }
            set
            {
                if (_Angle != value)
                {
                    _Angle = value;
                    NotifyPropertyChanged("Angle");
                }
            }
        }
        //标志
        public bool _TIsSignVisible = false;

        public bool TIsSignVisible
        {
            get { return _TIsSignVisible; }
            set
            {
                if (_TIsSignVisible != value)
                {
                    _TIsSignVisible = value;
                    NotifyPropertyChanged("TIsSignVisible");
                }
            }
        }

        //删除
        public bool _TIsDeleteVisible = false;
        public bool TIsDeleteVisible
        {
            get { return _TIsDeleteVisible; }
            set
            {
                if (_TIsDeleteVisible != value)
                {
                    _TIsDeleteVisible = value;
                    NotifyPropertyChanged("TIsDeleteVisible");
                }
            }
        }

        //点
        public ObservableCollection<PolygonPoint> _PolygonPoints = new ObservableCollection<PolygonPoint>();
        public ObservableCollection<PolygonPoint> PolygonPoints
        {
            get { return _PolygonPoints; }
            set
            {
                if (_PolygonPoints != value)
                {
                    _PolygonPoints = value;
                    NotifyPropertyChanged("PolygonPoints");
                }
            }
        }

        #endregion

    }
    #endregion
}
