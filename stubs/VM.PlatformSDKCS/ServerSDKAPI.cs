using System;

// Stand-in for the vision platform SDK's calls on the platform's own machine (ServerSDKAPI). No
// platform is reached from here: each call answers as a disconnected platform does, with false.
namespace VM.PlatformSDKCS
{
    public static class ServerSDKAPI
    {
        /// <summary>Lists a remote folder into list; false, as there is no remote host.</summary>
        public static bool FtpRemoteFileList(IntPtr handle, string path, ref QualavexSdkDefine.FTP_REMOTE_FILE_LIST_INFO list, bool flag)
        {
            return false;
        }

        /// <summary>Reads a remote listing into buffer, reporting the size it needs; false, as there is no remote host.</summary>
        public static bool FtpRemoteList(IntPtr handle, string path, ref int bufferSize, ref byte[] buffer, bool flag)
        {
            return false;
        }

        /// <summary>Checks a remote path; false, as there is no remote host.</summary>
        public static bool FtpCheckFileName(IntPtr handle, string path)
        {
            return false;
        }
    }
}
