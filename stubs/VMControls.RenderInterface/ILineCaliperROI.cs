// Stand-in for the vision platform's VMControls.RenderInterface.ILineCaliperROI: calipers along a line.
using System.Windows;

namespace VMControls.RenderInterface
{
    public interface ILineCaliperROI : ICaliper
    {
        Point StartPoint { get; set; }

        Point EndPoint { get; set; }

        double CaliperRotateAngle { get; set; }
    }
}
