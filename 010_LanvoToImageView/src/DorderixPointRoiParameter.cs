/*
 * Holds the parameters of a single-point ROI: a name and a centre starting at (0,0). Changes are
 * announced through RoiParameter notifications. The X and Y setters rebuild the point through
 * CenterPoint, which raises CenterPoint, CenterX and CenterY together.
 */
using System;
using System.Windows;
using Windows = System.Windows;

namespace LanvoTo.ImageView
{
    /// <summary>
    /// 点ROI参数
    /// </summary>
    public class DorderixPointRoiParameter: RoiParameter
    {
        public string _Name = "点";
        public System.Windows.Point _centerpoint = new Point(0, 0);
        /// <summary>
        /// ROI名称
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set
            {
                // Name raises no change notification.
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
                // Assigning an equal point is ignored, so no notifications fire.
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
                // For example, X = 3 with centre (0,0) builds (3,0). CenterX is announced again
                // here even if X was already 3.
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
    }
}
