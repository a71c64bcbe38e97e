// Stand-in for the vision platform's VmInterfaceManager: the script editor only names its type, to
// hand the assembly that holds it to code completion.
namespace VM.PlatformSDKCS
{
    public class VmInterfaceManager
    {
    }
}
