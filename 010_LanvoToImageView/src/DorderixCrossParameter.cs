/*
 * Holds a cross marker position as two independent coordinates, and each raises a notification
 * named after its property only when its value changes. Selection, visibility, label and the save
 * hooks come from RoiParameter. With no PastROI override, pasting reaches the base method, which
 * throws NotImplementedException.
 */
using LanvoTo.ImageView;
using System;
using System.Windows;

namespace LanvoTo.ImageView
{
    /// <summary>
    /// 十字标参数
    /// </summary>
    public class DorderixCrossParameter : RoiParameter
    {
        /// <summary>
        /// X坐标位置
        /// </summary>
        [NonSerialized]
        public double _pointX;
        /// <summary>
        /// X坐标位置
        /// </summary>
        public double PointX
        {
            get
            {
                return _pointX;
            }
            set
            {
                // This is an exact double comparison, so any difference, however small, notifies.
                if (_pointX != value)
                {
                    _pointX = value;
                    this.NotifyPropertyChanged("PointX");
                }
            }
        }
        /// <summary>
        /// Y坐标位置
        /// </summary>
        [NonSerialized]
        public double _pointY;
        /// <summary>
        /// Y坐标位置
        /// </summary>
        public double PointY
        {
            get
            {
                return _pointY;
            }
            set
            {
                if (_pointY != value)
                {
                    _pointY = value;
                    this.NotifyPropertyChanged("PointY");
                }
            }
        }
    }
}
