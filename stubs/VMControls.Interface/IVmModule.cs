// Stand-in for the vision platform's module interface (VMControls.Interface.IVmModule), which
// every tool module implements.
namespace VMControls.Interface
{
    public interface IVmModule
    {
    }
}
