// Stand-in for the vision platform's VMControls.RenderInterface.NormalizedUroRectROIModel: a rectangle ROI that does not rotate.
namespace VMControls.RenderInterface
{
    public class NormalizedUroRectROIModel : NormalizedRectROIModel, IUroRectROI
    {
    }
}
