/*
 * Describes a coordinate frame as an origin point and two direction vectors, each stored as a
 * Point. The three setters are independent. Nothing normalizes the vectors, keeps them
 * perpendicular or moves them with the origin, so a caller changing the frame sets each part
 * separately and gets one notification per part that changed.
 */
using LanvoTo.ImageView;
using System;
using System.Windows;

namespace LanvoTo.ImageView
{
    /// <summary>
    /// XY坐标系参数
    /// </summary>
    public class DorderixXYParameter : RoiParameter
    {
        /// <summary>
        /// 原点坐标
        /// </summary>
        [NonSerialized]
        public Point _OriginPoint;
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
                // A new origin leaves both vectors unchanged.
                if (_OriginPoint != value)
                {
                    _OriginPoint = value;
                    this.NotifyPropertyChanged("OriginPoint");
                }
            }
        }
        /// <summary>
        /// X方向向量
        /// </summary>
        [NonSerialized]
        public Point _XVector;
        /// <summary>
        /// X方向向量
        /// </summary>
        public Point XVector
        {
            get
            {
                return _XVector;
            }
            set
            {
                // Point equality compares both components exactly, so reassigning the same vector
                // raises no notification.
                if (_XVector != value)
                {
                    _XVector = value;
                    this.NotifyPropertyChanged("XVector");
                }
            }
        }

        /// <summary>
        /// Y方向向量
        /// </summary>
        [NonSerialized]
        public Point _YVector;
        /// <summary>
        /// Y方向向量
        /// </summary>
        public Point YVector
        {
            get
            {
                return _YVector;
            }
            set
            {
                if (_YVector != value)
                {
                    _YVector = value;
                    this.NotifyPropertyChanged("YVector");
                }
            }
        }
    }
}
