/*
 * Holds the data for image-view shapes. ShapeParameter supplies change notification, a visibility
 * flag, a free Tag and a type name taken from the class name. DorderixRectangleShapeParameter adds
 * a center, size and angle; its setters, like the visibility setter, raise PropertyChanged only
 * when the value changes.
 */
using LanvoTo.ImageView;

using System.Windows;
using System.Xml.Serialization;

using Dorderix.Xml;
using System.ComponentModel;
using Apps.Localization;

namespace LanvoTo.ImageView
{
    /// <summary>
    /// 图形基类
    /// </summary>
    public class ShapeParameter : BaseNode, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public string RoiType
        {
            get
            {
                // The class name without "Parameter", e.g. DorderixRectangleShapeParameter gives
                // DorderixRectangleShape.
                return GetType().Name.Replace("Parameter", "");
            }
        }
        public bool TIsVisible
        {
            get
            {
                return _TIsVisible;
            }
            set
            {
                if (_TIsVisible != value)
                {
                    _TIsVisible = value;
                    NotifyPropertyChanged("TIsVisible");
                }
            }
        }
        public object Tag
        {
            get
            {
                return _Tag;
            }
            set
            {
                // Unlike the other setters, Tag notifies on every assignment, even of the same
                // object.
                _Tag = value;
                NotifyPropertyChanged("Tag");
            }
        }
        /// <summary>
        /// Public backing field; writing it directly skips the notification.
        /// </summary>
        public bool _TIsVisible = true;

        private object _Tag;
    }
    /// <summary>
    /// 矩形
    /// </summary>
    public class DorderixRectangleShapeParameter : ShapeParameter, Apps.Interface.IRect
    {
        public Point CenterPoint
        {
            get
            {
                return _CenterPoint;
            }
            set
            {
                if (_CenterPoint != value)
                {
                    _CenterPoint = value;
                    // Listeners receive this change under CenterPoint, CenterX and CenterY.
                    NotifyPropertyChanged("CenterPoint");
                    NotifyPropertyChanged("CenterX");
                    NotifyPropertyChanged("CenterY");
                }
            }
        }


        /// <summary>
        /// Float view of CenterPoint.X. The empty setter ignores assignments, so the center changes
        /// only through CenterPoint; CenterY below works the same way.
        /// </summary>
        public float CenterX
        {
            get
            {
                return (float)CenterPoint.X;
            }
            set
            {
            }
        }
        public float CenterY
        {
            get
            {
                return (float)CenterPoint.Y;
            }
            set
            {
            }
        }

        public float Width
        {
            get
            {
                return _width;
            }
            set
            {
                // Width, Height and Angle compare with exact float equality, so any difference,
                // however small, notifies.
                if (_width != value)
                {
                    _width = value;
                    NotifyPropertyChanged("Width");
                }
            }
        }

        public float Height
        {
            get
            {
                return _height;
            }
            set
            {
                if (_height != value)
                {
                    _height = value;
                    NotifyPropertyChanged("Height");
                }
            }
        }

        public float Angle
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
                    NotifyPropertyChanged("Angle");
                }
            }
        }


        /// <summary>
        /// These fields are public too, so direct writes raise no PropertyChanged, and listeners of
        /// CenterX and CenterY are not told either.
        /// </summary>
        public Point _CenterPoint = new Point(0, 0);
        public float _width = 0;
        public float _height = 0;
        public float _Angle = 0;
    }
}
