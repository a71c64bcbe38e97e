// Stand-in for the vision platform's VM.Utility.SingleInstance.RemoteOperate: whether the
// program works on a vision server on another machine. Here it never does.
namespace VM.Utility.SingleInstance
{
    public static class RemoteOperate
    {
        public static bool IsRemoteMode
        {
            get { return false; }
        }
    }
}
