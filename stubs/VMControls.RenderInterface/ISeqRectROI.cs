// Stand-in for the vision platform's VMControls.RenderInterface.ISeqRectROI: a rectangle ROI of an image sequence.
namespace VMControls.RenderInterface
{
    public interface ISeqRectROI : IRectROI
    {
    }
}
