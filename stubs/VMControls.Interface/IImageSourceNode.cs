// Stand-in for the vision platform's VMControls.Interface.IImageSourceNode: a module that produces
// images (a camera or image source).
namespace VMControls.Interface
{
    public interface IImageSourceNode
    {
    }
}
