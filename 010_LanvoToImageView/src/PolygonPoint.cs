using System.ComponentModel;
using Dorderix.Xml;

namespace LanvoTo.ImageView
{
    /// <summary>
    /// A vertex in image pixels. The fields x and y are what the XML mapper reads and saves; X
    /// and Y are the same values with change notification, which the vertex handles bind to.
    /// </summary>
    public class PolygonPoint : BaseNode, INotifyPropertyChanged
    {
        public float x;
        public float y;

        public event PropertyChangedEventHandler PropertyChanged;

        public float X
        {
            get { return x; }
            set
            {
                if (x != value)
                {
                    x = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("X"));
                }
            }
        }

        public float Y
        {
            get { return y; }
            set
            {
                if (y != value)
                {
                    y = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Y"));
                }
            }
        }
    }
}
