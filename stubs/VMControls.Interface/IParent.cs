// Stand-in for the vision platform's VMControls.Interface.IParent: an object that belongs to another (a module's parameters to the module).
namespace VMControls.Interface
{
    public interface IParent
    {
        object Parent { get; }
    }
}
