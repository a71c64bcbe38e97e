using System;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;

namespace DorderixExternalCall.Common
{
    /// <summary>
    /// The Win32 file-mapping calls through which the platform hands over image frames in shared
    /// memory (kernel32, so Windows only). The rights the callers pass (Read) have the value of
    /// the Win32 FILE_MAP_ flag of the same name.
    /// </summary>
    public static class MemoryHelper
    {
        /// <summary>True in a 64-bit process, where frame lengths are read as 64-bit numbers.</summary>
        public static bool Is64
        {
            get { return Environment.Is64BitProcess; }
        }

        [DllImport("kernel32.dll", EntryPoint = "OpenFileMappingW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr OpenFileMapping(MemoryMappedFileRights dwDesiredAccess, bool bInheritHandle, string lpName);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject, MemoryMappedFileRights dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow, IntPtr dwNumberOfBytesToMap);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        /// <summary>The form 010 calls, with the rights boxed as a number (4 is Read).</summary>
        public static IntPtr OpenFileMapping(object dwDesiredAccess, bool bInheritHandle, string lpName)
        {
            return OpenFileMapping((MemoryMappedFileRights)Convert.ToInt32(dwDesiredAccess), bInheritHandle, lpName);
        }

        public static IntPtr MapViewOfFile(IntPtr hFileMappingObject, object dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow, IntPtr dwNumberOfBytesToMap)
        {
            return MapViewOfFile(hFileMappingObject, (MemoryMappedFileRights)Convert.ToInt32(dwDesiredAccess), dwFileOffsetHigh, dwFileOffsetLow, dwNumberOfBytesToMap);
        }
    }
}
