using System;
using System.Runtime.InteropServices;

namespace DorderixExternalCall.Common
{
    /// <summary>Copies between unmanaged memory, byte arrays and the SDK's sequential structures.</summary>
    public static class ExternalCallHelper
    {
        /// <summary>The length bytes that start at the pointer, as a new array.</summary>
        public static byte[] IntPtr2Bytes(IntPtr ptr, int length)
        {
            byte[] bytes = new byte[length];
            Marshal.Copy(ptr, bytes, 0, length);
            return bytes;
        }

        /// <summary>
        /// The structure laid out in the length bytes that start at offset; fewer bytes than the
        /// structure needs throw an ArgumentException.
        /// </summary>
        public static T BytesToStruct<T>(byte[] data, int offset, int length) where T : struct
        {
            int size = Marshal.SizeOf<T>();
            if (length < size || offset < 0 || offset + size > data.Length)
                throw new ArgumentException(string.Format("{0} needs {1} bytes, {2} given", typeof(T).Name, size, length));
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                return Marshal.PtrToStructure<T>(handle.AddrOfPinnedObject() + offset);
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
