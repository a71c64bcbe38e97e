// Stand-in for the vision platform's VM.PlatformSDKCS.VmException: an SDK call refused with an
// error code.
using System;

namespace VM.PlatformSDKCS
{
    public class VmException : Exception
    {
        public VmException(int errorCode)
            : base("0x" + errorCode.ToString("X8"))
        {
            this.errorCode = errorCode;
        }

        public int errorCode;

        public string errorMessage
        {
            get { return Message; }
        }
    }
}
