// Stand-in for the vision platform's VMControls.RenderInterface.ILineRectROI: a rectangle ROI of a line-scan image.
namespace VMControls.RenderInterface
{
    public interface ILineRectROI : IRectROI
    {
    }
}
