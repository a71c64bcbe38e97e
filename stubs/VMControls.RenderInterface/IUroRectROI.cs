// Stand-in for the vision platform's VMControls.RenderInterface.IUroRectROI: a rectangle ROI that does not rotate.
namespace VMControls.RenderInterface
{
    public interface IUroRectROI : IRectROI
    {
    }
}
