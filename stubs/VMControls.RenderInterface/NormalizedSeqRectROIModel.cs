// Stand-in for the vision platform's VMControls.RenderInterface.NormalizedSeqRectROIModel: a rectangle ROI of an image sequence.
namespace VMControls.RenderInterface
{
    public class NormalizedSeqRectROIModel : NormalizedRectROIModel, ISeqRectROI
    {
    }
}
