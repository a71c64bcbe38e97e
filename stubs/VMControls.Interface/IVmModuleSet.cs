// Stand-in for the vision platform's VMControls.Interface.IVmModuleSet: a module that holds modules (a procedure or group).
namespace VMControls.Interface
{
    public interface IVmModuleSet : IChildren
    {
    }
}
