// Stand-in for the vision platform's VMControls.Interface.INameObject: a named object of the solution.
namespace VMControls.Interface
{
    public interface INameObject
    {
        string Name { get; }
    }
}
