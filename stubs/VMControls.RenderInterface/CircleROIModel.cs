// Stand-in for the vision platform's VMControls.RenderInterface.CircleROIModel: a circle (ring) ROI.
namespace VMControls.RenderInterface
{
    public class CircleROIModel : RoiBaseParameter, ICircleROI
    {
        public double Radius { get; set; }

        public double MinRadius { get; set; }
    }
}
