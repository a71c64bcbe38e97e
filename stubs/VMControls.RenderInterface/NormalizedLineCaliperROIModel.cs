// Stand-in for the vision platform's VMControls.RenderInterface.NormalizedLineCaliperROIModel: calipers along a line as stored.
namespace VMControls.RenderInterface
{
    public class NormalizedLineCaliperROIModel : LineCaliperROIModel
    {
    }
}
