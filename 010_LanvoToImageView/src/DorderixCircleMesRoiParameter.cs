/*
 * Holds the parameters of a circular ROI: name, centre and radius. It raises change notifications
 * through the RoiParameter base so that bound views follow edits. All centre edits go through
 * CenterPoint, which announces CenterPoint, CenterX and CenterY together.
 */
using System;
using System.Windows;
using Windows = System.Windows;

namespace LanvoTo.ImageView
{
    /// <summary>
    /// 圆ROI参数
    /// </summary>
    public class DorderixCircleMesRoiParameter : RoiParameter
    {
        public string _Name = "圆";
        public System.Windows.Point _centerpoint = new Point();
        public double _Radius = 0;
        /// <summary>
        /// ROI名称
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set
            {
                // Name raises no change notification, unlike the other properties.
                this._Name = value;
            }
        }
        /// <summary>
        /// 坐标
        /// </summary>
        public Point CenterPoint
        {
            get { return _centerpoint; }
            set
            {
                // Assigning an equal point does nothing, which keeps repeated sets from flooding
                // bindings.
                if (_centerpoint != value)
                {
                    this._centerpoint = value;
                    this.NotifyPropertyChanged("CenterPoint");
                    this.NotifyPropertyChanged("CenterX");
                    this.NotifyPropertyChanged("CenterY");

                }
            }
        }
        /// <summary>
        /// X坐标
        /// </summary>
        public Double CenterX
        {
            get
            {
                return CenterPoint.X;
            }
            set
            {
                // For example, X = 7 with centre (2,3) builds (7,3). The CenterX notification
                // below still fires when X is unchanged, and otherwise it repeats the one from
                // CenterPoint.
                CenterPoint = new Point(value, this.CenterPoint.Y);
                this.NotifyPropertyChanged("CenterX");
            }
        }
        /// <summary>
        /// Y坐标
        /// </summary>
        public Double CenterY
        {
            get
            {
                return CenterPoint.Y;
            }
            set
            {
                CenterPoint = new Point(this.CenterPoint.X, value);
                this.NotifyPropertyChanged("CenterY");
            }
        }
        /// <summary>
        /// 半径
        /// </summary>
        public Double Radius
        {
            get
            {
                return _Radius;
            }
            set
            {
                // Any value is stored, including zero or a negative one; only an actual change is
                // announced.
                if (_Radius != value)
                {
                    this._Radius = value;
                    this.NotifyPropertyChanged("Radius");
                }
            }
        }
    }
}
