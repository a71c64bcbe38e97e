// Stand-in for the vision platform's VMControls.RenderInterface.NormalizedLineRectROIModel: a rectangle ROI of a line-scan image.
namespace VMControls.RenderInterface
{
    public class NormalizedLineRectROIModel : NormalizedRectROIModel, ILineRectROI
    {
    }
}
