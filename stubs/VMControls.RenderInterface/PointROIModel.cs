// Stand-in for the vision platform's VMControls.RenderInterface.PointROIModel: a point ROI.
namespace VMControls.RenderInterface
{
    public class PointROIModel : RoiBaseParameter, IPointROI
    {
    }
}
