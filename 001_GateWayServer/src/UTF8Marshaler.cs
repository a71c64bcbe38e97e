/*
 * Converts between .NET strings and null-terminated UTF-8 byte buffers for the NativeMethods
 * string parameters that name this type as their custom marshaler. The runtime gets the one shared
 * instance from GetInstance and calls MarshalManagedToNative before the native call. It then calls
 * CleanUpNativeData afterwards to free the buffer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace GateWayServer
{
    public class UTF8Marshaler : ICustomMarshaler
    {
        static UTF8Marshaler instance = new UTF8Marshaler();
        public void CleanUpManagedData(object managedObj)
        {
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            Marshal.FreeHGlobal(pNativeData);
        }

        public int GetNativeDataSize()
        {
            return -1;
        }

        public IntPtr MarshalManagedToNative(object managedObj)
        {
            if (managedObj == null)
                return IntPtr.Zero;
            if (!(managedObj is string))
                throw new InvalidOperationException();
            byte[] utf8Str = Encoding.UTF8.GetBytes(managedObj as string);
            // One extra byte holds the terminating zero, so "é", which is 2 UTF-8 bytes, gets a
            // 3-byte buffer.
            IntPtr unmanagedPointer = Marshal.AllocHGlobal(utf8Str.Length + 1);
            Marshal.Copy(utf8Str, 0, unmanagedPointer, utf8Str.Length);
            Marshal.WriteByte(unmanagedPointer, utf8Str.Length, 0);//尾部加0
            return unmanagedPointer;
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            if (pNativeData == IntPtr.Zero)
                return null;
            List<byte> b = new List<byte>();
            int offset = 0;
            // Collects bytes up to, but not including, the first zero byte.
            for (; ; )
            {
                byte readByte = Marshal.ReadByte(pNativeData, offset);
                if (readByte == 0) { break; }
                b.Add(readByte);
                offset++;
            }
            return Encoding.UTF8.GetString(b.ToArray(), 0, b.Count);
        }
        /// <summary>
        /// The cookie is ignored, and every call returns the same instance.
        /// </summary>
        public static ICustomMarshaler GetInstance(string cookie)
        {
            return instance;
        }
    }
}
