// Stand-in for the vision platform's VMControls.RenderInterface.CircleMesROIModel: a circle ROI to measure.
namespace VMControls.RenderInterface
{
    public class CircleMesROIModel : RoiBaseParameter, ICircleMesROI
    {
        public double Radius { get; set; }
    }
}
