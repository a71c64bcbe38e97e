// Stand-in for the vision platform's VMControls.Interface.IChildren: a node with child nodes.
using System.Collections;

namespace VMControls.Interface
{
    public interface IChildren
    {
        IList Children { get; }
    }
}
