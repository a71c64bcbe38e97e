// Stand-in for the vision platform's VMControls.RenderInterface.IPointROI: a point ROI.
using System.Windows;

namespace VMControls.RenderInterface
{
    public interface IPointROI : IROI
    {
        Point CenterPoint { get; set; }
    }
}
