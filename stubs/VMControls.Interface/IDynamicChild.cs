// Stand-in for the vision platform's VMControls.Interface.IDynamicChild: an item whose children are made when asked for.
using System.Collections;

namespace VMControls.Interface
{
    public interface IDynamicChild
    {
        IList GetDynamicChild();
    }
}
