/*
 * Checks the custom marshaler that passes strings to native code as zero-terminated UTF-8. A
 * string with non-ASCII text is written to native memory, compared byte for byte, read back and
 * freed. Null maps to a zero pointer both ways, and a value that is not a string is refused.
 */
using System;
using System.Runtime.InteropServices;
using GateWayServer;
using Xunit;

namespace GateWay.Tests
{
    public class UTF8MarshalerTests
    {
        [Fact]
        public void StringRoundTripsThroughNulTerminatedUtf8()
        {
            ICustomMarshaler marshaler = UTF8Marshaler.GetInstance(null);
            string text = "模块 é-1";
            IntPtr native = marshaler.MarshalManagedToNative(text);
            try
            {
                byte[] utf8 = System.Text.Encoding.UTF8.GetBytes(text);
                // One byte more than the UTF-8 text, to take in the terminator.
                byte[] written = new byte[utf8.Length + 1];
                Marshal.Copy(native, written, 0, written.Length);
                Assert.Equal(utf8, written[..utf8.Length]);
                Assert.Equal(0, written[utf8.Length]);
                Assert.Equal(text, marshaler.MarshalNativeToManaged(native));
            }
            finally
            {
                // The native buffer came from the marshaler, so it is freed through the marshaler.
                marshaler.CleanUpNativeData(native);
            }
            Assert.Equal(IntPtr.Zero, marshaler.MarshalManagedToNative(null));
            Assert.Null(marshaler.MarshalNativeToManaged(IntPtr.Zero));
            // A boxed int is not a string and is refused with InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => marshaler.MarshalManagedToNative(42));
        }
    }
}
