// Stand-in for the vision platform's VMControls.RenderInterface.LineROIModel: a line ROI.
using System.Windows;

namespace VMControls.RenderInterface
{
    public class LineROIModel : RoiBaseParameter, ILineROI
    {
        public Point StartPoint { get; set; }

        public Point EndPoint { get; set; }
    }
}
