// Stand-in for the vision platform's VMControls.RenderInterface.ICircleMesROI: a circle ROI to measure.
using System.Windows;

namespace VMControls.RenderInterface
{
    public interface ICircleMesROI : IROI
    {
        Point CenterPoint { get; set; }

        double Radius { get; set; }
    }
}
