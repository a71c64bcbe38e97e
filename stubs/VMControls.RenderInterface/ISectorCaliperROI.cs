// Stand-in for the vision platform's VMControls.RenderInterface.ISectorCaliperROI: calipers along an arc.
using System.Windows;

namespace VMControls.RenderInterface
{
    public interface ISectorCaliperROI : ICaliper
    {
        Point StartPoint { get; set; }

        Point EndPoint { get; set; }

        double Radius { get; set; }

        bool IsLargeArc { get; set; }

        bool IsClockwise { get; set; }
    }
}
