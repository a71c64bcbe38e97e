using System.ComponentModel;
using System.Windows.Media;

namespace LanvoTo.ImageView
{
    /// <summary>
    /// The settings of a DorderixShowCross (BindingModel binds each to the control): colour, line
    /// thickness, size, and the offset of its centre from the image centre in image pixels.
    /// </summary>
    public class DorderixShowCrossModel : INotifyPropertyChanged
    {
        private Brush colorBrush = new SolidColorBrush(Colors.Red);
        private double thickness = 1;
        private double width = 30;
        private double height = 30;
        private double offsetX;
        private double offsetY;

        public event PropertyChangedEventHandler PropertyChanged;

        public Brush ColorBrush { get { return colorBrush; } set { colorBrush = value; Notify("ColorBrush"); } }

        public double Thickness { get { return thickness; } set { thickness = value; Notify("Thickness"); } }

        public double Width { get { return width; } set { width = value; Notify("Width"); } }

        public double Height { get { return height; } set { height = value; Notify("Height"); } }

        public double OffsetX { get { return offsetX; } set { offsetX = value; Notify("OffsetX"); } }

        public double OffsetY { get { return offsetY; } set { offsetY = value; Notify("OffsetY"); } }

        private void Notify(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
