// Stand-in for the vision platform's VM.Core.VmConstantIO: a constant a parameter is bound to, the
// text in Name.
namespace VM.Core
{
    public class VmConstantIO : VmIO
    {
    }
}
