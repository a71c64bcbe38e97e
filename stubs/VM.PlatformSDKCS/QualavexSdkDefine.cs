using System;
using System.Runtime.InteropServices;

// Stand-in for the vision platform SDK's structure and enum definitions (QualavexSdkDefine), with
// only the members the project calls. Partial, so each further group of definitions can take a
// file of its own.
namespace VM.PlatformSDKCS
{
    public static partial class QualavexSdkDefine
    {
        /// <summary>A remote folder listing: FileNum FTP_REMOTE_FILE_INFO entries, one after another at FTPFileInfos.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct FTP_REMOTE_FILE_LIST_INFO
        {
            public int FileNum;
            public IntPtr FTPFileInfos;
        }

        /// <summary>One remote entry: zero-padded UTF-8 name, time and permission text ("d..." for a folder), and size.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct FTP_REMOTE_FILE_INFO
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] FileName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] FileTime;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] FilePermission;
            public uint FileSize;
        }
    }
}
