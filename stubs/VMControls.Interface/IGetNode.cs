// Stand-in for the vision platform's VMControls.Interface.IGetNode: a tree that finds its nodes by name.
namespace VMControls.Interface
{
    public interface IGetNode
    {
        object GetNode(string name);
    }
}
