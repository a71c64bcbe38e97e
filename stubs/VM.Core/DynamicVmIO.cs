// Stand-in for the vision platform's VM.Core.DynamicVmIO: an IO added to a module at run time
// (a dynamic input or output).
namespace VM.Core
{
    public class DynamicVmIO : VmIO
    {
        public bool VisibleInResultTree { get; set; } = true;
        public bool IsForce { get; private set; }

        public void SetIsForce(bool isForce)
        {
            IsForce = isForce;
        }
    }
}
