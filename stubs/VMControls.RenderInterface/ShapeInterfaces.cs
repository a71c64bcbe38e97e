// Stand-in for the vision platform's VMControls.RenderInterface shape interfaces: the point and
// rectangle results the platform's image view draws, and the holder of them (IMultiPoint).
namespace VMControls.RenderInterface
{
    public interface IMultiPoint
    {
    }

    public interface IOutlinePoint
    {
    }

    public interface IMicroPoint
    {
    }

    public interface IRectangle
    {
    }
}
