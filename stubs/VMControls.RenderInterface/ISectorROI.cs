// Stand-in for the vision platform's VMControls.RenderInterface.ISectorROI: an annular sector ROI.
using System.Windows;

namespace VMControls.RenderInterface
{
    public interface ISectorROI : IROI
    {
        Point CenterPoint { get; set; }

        double Radius { get; set; }

        double MinRadius { get; set; }

        double StartAngle { get; set; }

        double EndAngle { get; set; }
    }
}
