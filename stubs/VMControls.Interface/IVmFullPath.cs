// Stand-in for the vision platform's VMControls.Interface.IVmFullPath: an object with a path in the solution tree.
namespace VMControls.Interface
{
    public interface IVmFullPath
    {
        string FullPath { get; }
    }
}
