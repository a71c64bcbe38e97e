// Stand-in for the vision platform's VMControls.RenderInterface.NormalizedCircleROIModel: a circle ROI as stored.
namespace VMControls.RenderInterface
{
    public class NormalizedCircleROIModel : CircleROIModel
    {
    }
}
