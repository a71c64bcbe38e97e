// Stand-in for the vision platform's VMControls.RenderInterface.IFixSize: a value shown in a window of a fixed size.
using System.Windows;

namespace VMControls.RenderInterface
{
    public interface IFixSize
    {
        Size FixSize { get; }
    }
}
