// Stand-in for the vision platform's VMControls.RenderInterface.NormalizedCircleMesROIModel: a circle ROI to measure as stored.
namespace VMControls.RenderInterface
{
    public class NormalizedCircleMesROIModel : CircleMesROIModel
    {
    }
}
