// Stand-in for the vision platform's remote-operation state: whether the program works on a
// platform on another machine. With no platform it never does.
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
