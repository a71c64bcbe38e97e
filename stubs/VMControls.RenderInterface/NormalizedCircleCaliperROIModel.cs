// Stand-in for the vision platform's VMControls.RenderInterface.NormalizedCircleCaliperROIModel: calipers around a circle as stored.
namespace VMControls.RenderInterface
{
    public class NormalizedCircleCaliperROIModel : CircleCaliperROIModel
    {
    }
}
