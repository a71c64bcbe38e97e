// Stand-in for the vision platform's VM.Core.QUALAVEXGroup: a group module (a module set that
// runs its modules in a loop, with a LoopIndex output).
namespace VM.Core
{
    public class QUALAVEXGroup : VmModuleSet
    {
    }
}
