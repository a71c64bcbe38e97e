// Stand-in for the vision platform's VMControls.RenderInterface.NormalizedLineROIModel: a line ROI as stored.
namespace VMControls.RenderInterface
{
    public class NormalizedLineROIModel : LineROIModel
    {
    }
}
