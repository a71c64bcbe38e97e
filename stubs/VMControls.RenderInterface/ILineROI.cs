// Stand-in for the vision platform's VMControls.RenderInterface.ILineROI: a line ROI.
using System.Windows;

namespace VMControls.RenderInterface
{
    public interface ILineROI : IROI
    {
        Point StartPoint { get; set; }

        Point EndPoint { get; set; }
    }
}
