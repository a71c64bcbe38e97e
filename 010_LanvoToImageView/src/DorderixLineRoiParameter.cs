/*
 * Holds the parameters of a straight-line ROI: a name plus start and end points. It raises
 * RoiParameter change notifications so bound views stay current. Each endpoint has a Point
 * property and X/Y wrappers. The wrappers build a new Point and route it through the Point setter,
 * which announces the point and both coordinates together.
 */
using System;
using System.Windows;

namespace LanvoTo.ImageView
{
    /// <summary>
    /// 直线ROI参数
    /// </summary>
    public class DorderixLineRoiParameter:RoiParameter
    {
        public string _Name = "直线";
        public System.Windows.Point _startpoint = new Point();
        public System.Windows.Point _endpoint = new Point();
        /// <summary>
        /// ROI名
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set
            {
                // Name raises no change notification, so bindings do not see renames.
                this._Name = value;
            }
        }
        /// <summary>
        /// ROI起点
        /// </summary>
        public Point StartPoint
        {
            get { return _startpoint; }
            set
            {
                // An equal point is ignored, so reassigning the same start raises nothing.
                if (_startpoint != value)
                {
                    this._startpoint = value;
                    this.NotifyPropertyChanged("StartPoint");
                    this.NotifyPropertyChanged("StartPointX");
                    this.NotifyPropertyChanged("StartPointY");
                }
            }
        }
        /// <summary>
        /// ROI起点X
        /// </summary>
        public Double StartPointX
        {
            get
            {
                return StartPoint.X;
            }
            set
            {
                // For example, StartPointX = 5 with a start of (2,3) builds (5,3). The StartPoint
                // setter announces StartPoint, StartPointX and StartPointY, and StartPointX is
                // announced again here, even when 5 equals the old X.
                StartPoint = new Point(value, this.StartPoint.Y);
                this.NotifyPropertyChanged("StartPointX");
            }
        }
        /// <summary>
        /// ROI起点Y
        /// </summary>
        public Double StartPointY
        {
            get
            {
                return StartPoint.Y;
            }
            set
            {
                // Keeps the current X and swaps in the new Y. The Y notification then fires
                // whether or not the point changed.
                StartPoint = new Point(this.StartPoint.X, value);
                this.NotifyPropertyChanged("StartPointY");
            }
        }
        /// <summary>
        /// ROI终点
        /// </summary>
        public Point EndPoint
        {
            get { return _endpoint; }
            set
            {
                // Same rule as the start point: only a different end point is stored and
                // announced, covering EndPoint, EndPointX and EndPointY.
                if (_endpoint != value)
                {
                    this._endpoint = value;
                    this.NotifyPropertyChanged("EndPoint");
                    this.NotifyPropertyChanged("EndPointX");
                    this.NotifyPropertyChanged("EndPointY");
                }
            }
        }
        /// <summary>
        /// ROI终点X
        /// </summary>
        public Double EndPointX
        {
            get
            {
                return EndPoint.X;
            }
            set
            {
                // For example, EndPointX = 9 with an end of (4,6) gives (9,6). EndPointX is then
                // announced a second time here.
                EndPoint = new Point(value, this.EndPoint.Y);
                this.NotifyPropertyChanged("EndPointX");
            }
        }
        /// <summary>
        /// ROI终点Y
        /// </summary>
        public Double EndPointY
        {
            get
            {
                return EndPoint.Y;
            }
            set
            {
                EndPoint = new Point(this.EndPoint.X, value);
                this.NotifyPropertyChanged("EndPointY");
            }
        }
    }
}
