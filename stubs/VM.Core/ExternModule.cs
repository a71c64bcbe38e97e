// Stand-in for the vision platform's VM.Core.ExternModule: the solution's custom module, which holds
// what the parameter tabs add outside any module.
namespace VM.Core
{
    public class ExternModule
    {
    }
}
