// Stand-in for the vision platform's VMControls.RenderInterface.NormalizedPointROIModel: a point ROI as stored.
namespace VMControls.RenderInterface
{
    public class NormalizedPointROIModel : PointROIModel
    {
    }
}
