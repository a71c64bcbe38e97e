// Stand-in for the vision platform's VMControls.RenderInterface.ICircleCaliperROI: calipers around a circle.
using System.Windows;

namespace VMControls.RenderInterface
{
    public interface ICircleCaliperROI : ICaliper
    {
        Point CenterPoint { get; set; }

        double Radius { get; set; }

        double StartAngle { get; set; }
    }
}
