// Stand-in for the vision platform's VMControls.RenderInterface.NormalizedRectROIModel: a rectangle ROI in image coordinates as stored.
namespace VMControls.RenderInterface
{
    public class NormalizedRectROIModel : RectROIModel
    {
    }
}
