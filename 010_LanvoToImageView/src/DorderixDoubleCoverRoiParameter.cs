/*
 * Describes two rectangles, each stored as its own origin, width, height and angle, with no
 * derived center and no link between the two sets. Each setter stores its value and notifies only
 * its own property name on change. Unlike the single-rectangle parameter, changing a width or
 * height here leaves the origin where it is. Because the class implements IROISign, RoiParameter
 * encodes Sign into SaveROISign on save and restores it on Init. PastROI is not overridden, so
 * pasting this ROI throws through the base method.
 */
using System.Windows;

namespace LanvoTo.ImageView
{
    /// <summary>
    /// 矩形ROI参数序列化对象
    /// </summary>
    public class DorderixDoubleCoverRoiParameter : RoiParameter, VMControls.RenderInterface.IROISign
    {
        /// <summary>
        /// 原点坐标
        /// </summary>
        public Point _OriginPointFirst = new Point(0, 0);
        /// <summary>
        /// 第一个矩形原点坐标
        /// </summary>
        public Point OriginPointFirst
        {
            get
            {
                return _OriginPointFirst;
            }
            set
            {
                // Point equality compares X and Y, so assigning an equal point raises nothing.
                if (_OriginPointFirst != value)
                {
                    _OriginPointFirst = value;
                    this.NotifyPropertyChanged("OriginPointFirst");
                }
            }
        }
        /// <summary>
        /// 宽度
        /// </summary>
        public double _WidthFirst = 0;
        /// <summary>
        /// 第一个矩形宽度
        /// </summary>
        public double WidthFirst
        {
            get
            {
                return _WidthFirst;
            }
            set
            {
                // The value is stored as given, with no clamping, so zero or negative widths are
                // accepted.
                if (_WidthFirst != value)
                {
                    _WidthFirst = value;
                    this.NotifyPropertyChanged("WidthFirst");
                }
            }
        }
        /// <summary>
        /// 高度
        /// </summary>
        public double _HeightFirst = 0;
        /// <summary>
        /// 第一个矩形高度
        /// </summary>
        public double HeightFirst
        {
            get
            {
                return _HeightFirst;
            }
            set
            {
                if (_HeightFirst != value)
                {
                    _HeightFirst = value;
                    this.NotifyPropertyChanged("HeightFirst");
                }
            }
        }
        /// <summary>
        /// 角度
        /// </summary>
        public double _AngleFirst = 0;
        /// <summary>
        /// 第一个矩形角度
        /// </summary>
        public double AngleFirst
        {
            get
            {
                return _AngleFirst;
            }
            set
            {
                // The angle is stored as given, without wrapping into any range.
                if (_AngleFirst != value)
                {
                    _AngleFirst = value;
                    this.NotifyPropertyChanged("AngleFirst");
                }
            }
        }

        /// <summary>
        /// 原点坐标
        /// </summary>
        public Point _OriginPointSecond = new Point(0, 0);
        /// <summary>
        /// 第二个矩形原点坐标
        /// </summary>
        public Point OriginPointSecond
        {
            get
            {
                return _OriginPointSecond;
            }
            set
            {
                // Changes to the second rectangle notify only their own property names; listeners
                // watching the first rectangle's names are not told.
                if (_OriginPointSecond != value)
                {
                    _OriginPointSecond = value;
                    this.NotifyPropertyChanged("OriginPointSecond");
                }
            }
        }
        /// <summary>
        /// 宽度
        /// </summary>
        public double _WidthSecond = 0;
        /// <summary>
        /// 第二个矩形宽度
        /// </summary>
        public double WidthSecond
        {
            get
            {
                return _WidthSecond;
            }
            set
            {
                if (_WidthSecond != value)
                {
                    _WidthSecond = value;
                    this.NotifyPropertyChanged("WidthSecond");
                }
            }
        }
        /// <summary>
        /// 高度
        /// </summary>
        public double _HeightSecond = 0;
        /// <summary>
        /// 第二个矩形高度
        /// </summary>
        public double HeightSecond
        {
            get
            {
                return _HeightSecond;
            }
            set
            {
                if (_HeightSecond != value)
                {
                    _HeightSecond = value;
                    this.NotifyPropertyChanged("HeightSecond");
                }
            }
        }
        /// <summary>
        /// 角度
        /// </summary>
        public double _AngleSecond = 0;
        /// <summary>
        /// 第二个矩形角度
        /// </summary>
        public double AngleSecond
        {
            get
            {
                return _AngleSecond;
            }
            set
            {
                if (_AngleSecond != value)
                {
                    _AngleSecond = value;
                    this.NotifyPropertyChanged("AngleSecond");
                }
            }
        }


        /// <summary>
        /// 名称
        /// </summary>
        private string _Name = "双矩形";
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
                // A rename raises no change notification.
                _Name = value;
            }
        }
        /// <summary>
        /// 标记
        /// </summary>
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
                // The value is always stored, but the notification fires only on a real change
                // among true, false and null. RoiParameter saves these three as 0, 1 and 2.
                var save = _Sign;
                _Sign = value;
                if (save != value)
                {
                    this.NotifyPropertyChanged("Sign");
                }
            }
        }
    }
}
