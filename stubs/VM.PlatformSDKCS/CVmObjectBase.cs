using System;

// Stand-in for the vision platform SDK's object base, which holds the handle of the session with
// the platform. There is no session here: the handle stays zero.
namespace VM.PlatformSDKCS
{
    public class CVmObjectBase
    {
        public static IntPtr mhandle = IntPtr.Zero;
    }
}
