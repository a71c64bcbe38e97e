/*
 * Models a rectangular ROI as a top-left origin plus a width and height, with the center computed
 * from them rather than stored. Every write to OriginPoint that changes it raises notifications
 * for OriginPoint, CenterX and CenterY, so anything bound to the center refreshes when the origin
 * moves. The Width and Height setters keep the center fixed and move the origin instead. CenterX,
 * CenterY and CenterPoint move the origin and keep the size. Because the class implements
 * IROISign, RoiParameter converts its tri-state Sign into SaveROISign around saving and loading.
 */
using LanvoTo.ImageView;
using System;
using System.Windows;
using VMControls.RenderInterface;

namespace LanvoTo.ImageView
{
    /// <summary>
    /// 矩形ROI参数序列化对象
    /// </summary>
    public class DorderixCoverRoiParameter : RoiParameter, IRectROI, IAngleEnable, IROISign
    {
        /// <summary>
        /// 原点坐标
        /// </summary>
        [NonSerialized]
        public Point _OriginPoint = new Point(0, 0);
        /// <summary>
        /// 原点坐标
        /// </summary>
        public Point OriginPoint
        {
            get
            {
                return _OriginPoint;
            }
            set
            {
                // The comparison skips notifications when an equal point is assigned. CenterX and
                // CenterY are raised too because both getters read the origin.
                if (_OriginPoint != value)
                {
                    _OriginPoint = value;
                    this.NotifyPropertyChanged("OriginPoint");
                    this.NotifyPropertyChanged("CenterX");
                    this.NotifyPropertyChanged("CenterY");
                }
            }
        }
        /// <summary>
        /// 宽度
        /// </summary>
        [NonSerialized]
        public double _width = 0;
        /// <summary>
        /// 宽度
        /// </summary>
        public double Width
        {
            get
            {
                return _width;
            }
            set
            {
                if (_width != value)
                {
                    // The center is read before _width changes because CenterX depends on Width.
                    // For example, origin X 10 and width 20 give center 20; setting width 40 moves
                    // origin X to 20 - 40/2 = 0, so the center stays at 20 and the rectangle grows
                    // on both sides.
                    var saveCx = CenterX;
                    _width = value;
                    this.NotifyPropertyChanged("Width");
                    OriginPoint = new Point(saveCx - _width / 2, OriginPoint.Y);
                }
            }
        }
        /// <summary>
        /// 高度
        /// </summary>
        [NonSerialized]
        public double _height = 0;
        /// <summary>
        /// 高度
        /// </summary>
        public double Height
        {
            get
            {
                return _height;
            }
            set
            {
                if (_height != value)
                {
                    // This is the same center-preserving step as in Width, on the vertical axis.
                    // Origin Y 5 with height 10 gives center 10, and a new height of 4 moves
                    // origin Y to 10 - 2 = 8.
                    var saveCy = CenterY;
                    _height = value;
                    this.NotifyPropertyChanged("Height");
                    OriginPoint = new Point(OriginPoint.X, saveCy - _height / 2);
                }
            }
        }
        /// <summary>
        /// 名称
        /// </summary>
        [NonSerialized]
        private string   _Name = "矩形";
        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                // A rename is stored directly and raises no change notification.
                _Name = value;
            }
        }
        /// <summary>
        /// 标记
        /// </summary>
        [NonSerialized]
        public bool? _Sign = true;
        /// <summary>
        /// 标记
        /// </summary>
        public bool? Sign
        {
            get
            {
                return _Sign;
            }
            set
            {
                // The new value is stored even when it is equal, but only a real change notifies.
                // null, true and false are three distinct states, so moving between null and false
                // also notifies.
                var save = _Sign;
                _Sign = value;
                if (save != value)
                {
                    this.NotifyPropertyChanged("Sign");
                }
            }
        }

        /// <summary>
        /// 标记可见性
        /// </summary>
        [NonSerialized]
        public bool _TIsSignVisible = true;
        /// <summary>
        /// 设置或获取 标记可见性 
        /// </summary>
        public bool TIsSignVisible
        {
            get
            {
                return _TIsSignVisible;
            }
            set
            {
                if (_TIsSignVisible != value)
                {
                    _TIsSignVisible = value;
                    this.NotifyPropertyChanged("TIsSignVisible");
                }
            }
        }

        /// <summary>
        /// 角度
        /// </summary>
        [NonSerialized]
        public double _Angle = 0;
        /// <summary>
        /// 角度
        /// </summary>
        public double Angle
        {
            get
            {
                return _Angle;
            }
            set
            {
                if (_Angle != value)
                {
                    _Angle = value;
                    this.NotifyPropertyChanged("Angle");
                }
            }
        }

        /// <summary>
        /// 中心点X坐标
        /// </summary>
        public double CenterX
        {
            get => OriginPoint.X + Width / 2;
            set
            {
                // Only the X of the origin moves, so the size is unchanged. The OriginPoint setter
                // already raises CenterX when the origin actually moves, and the call below raises
                // it again even when it did not.
                OriginPoint = new Point(value - Width / 2, OriginPoint.Y);
                this.NotifyPropertyChanged("CenterX");
            }
        }
        /// <summary>
        /// 中心Y坐标
        /// </summary>
        public double CenterY
        {
            get => OriginPoint.Y + Height / 2;
            set
            {
                OriginPoint = new Point(OriginPoint.X, value - Height / 2);
                this.NotifyPropertyChanged("CenterY");
            }
        }

        /// <summary>
        /// 角度可见性
        /// </summary>
        [NonSerialized]
        public bool _IsAngleVis = true;
        /// <summary>
        /// 角度可见性
        /// </summary>
        public bool IsAngleVis
        {
            get
            {
                return _IsAngleVis;
            }
            set
            {
                if (_IsAngleVis != value)
                {
                    _IsAngleVis = value;
                    this.NotifyPropertyChanged("IsAngleVis");
                }
            }
        }

        /// <summary>
        /// CenterX is set before CenterY, so the origin moves in two steps and raises two rounds of
        /// origin notifications.
        /// </summary>
        public System.Windows.Point CenterPoint { get => new Point(CenterX, CenterY); set { CenterX = value.X; CenterY = value.Y; } }
        /// <summary>
        /// This explicit mapping means callers using IAngleEnable read and write the same flag as
        /// IsAngleVis.
        /// </summary>
        bool IAngleEnable.IsAngleEnable { get => IsAngleVis; set => IsAngleVis = value; }

        /// <summary>
        /// 粘贴ROI
        /// </summary>
        /// <param name="center">中心坐标</param>
        public override void PastROI(Point center)
        {
            // This replaces the base method, which throws. The rectangle is recentered on the
            // given point and keeps its width, height and angle.
            CenterPoint = center;
        }
    }
}
