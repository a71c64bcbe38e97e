/*
 * Checks two helpers for platform SDK buffers and one localization lookup. BytesToStruct reads a
 * sequential struct from a slice of a byte array and refuses a slice that is too short or runs
 * past the end. IntPtr2Bytes copies unmanaged memory into a managed array. GetLang returns the key
 * itself, or a given fallback, for a key with no text.
 */
using System;
using System.Runtime.InteropServices;
using Apps.Localization;
using DorderixExternalCall.Common;
using Xunit;

namespace GateWay.Tests
{
    public class ExternalCallHelperTests
    {
        /// <summary>A result structure as the platform SDK lays it out (8 bytes with padding).</summary>
        [StructLayout(LayoutKind.Sequential)]
        struct RoiPoint
        {
            public int X;
            public short Y;
            public byte Flag;
        }

        [Fact]
        public void BytesToStructReadsAtAnOffsetAndRefusesShortData()
        {
            // There are 3 bytes before the 8-byte struct, so reading starts at offset 3.
            byte[] data = new byte[3 + 8];
            // X sits at struct offset 0, Y at 4 and Flag at 6, and byte 7 is padding that brings
            // the size to 8.
            BitConverter.GetBytes(-7).CopyTo(data, 3);
            BitConverter.GetBytes((short)300).CopyTo(data, 7);
            data[9] = 1;

            RoiPoint point = ExternalCallHelper.BytesToStruct<RoiPoint>(data, 3, 8);
            Assert.Equal(-7, point.X);
            Assert.Equal(300, point.Y);
            Assert.Equal(1, point.Flag);
            // A length of 7 is less than the struct's 8 bytes, and offset 4 with length 8 ends at
            // 12, past the 11-byte array, so both calls are refused.
            Assert.Throws<ArgumentException>(() => ExternalCallHelper.BytesToStruct<RoiPoint>(data, 3, 7));
            Assert.Throws<ArgumentException>(() => ExternalCallHelper.BytesToStruct<RoiPoint>(data, 4, 8));
        }

        [Fact]
        public void IntPtr2BytesCopiesUnmanagedMemory()
        {
            byte[] frame = { 1, 2, 3, 250, 0, 9 };
            IntPtr memory = Marshal.AllocHGlobal(frame.Length);
            try
            {
                Marshal.Copy(frame, 0, memory, frame.Length);
                Assert.Equal(frame, ExternalCallHelper.IntPtr2Bytes(memory, frame.Length));
                // Reading from memory + 2 starts at the third byte, so the 2 bytes there are 3 and
                // 250.
                Assert.Equal(new byte[] { 3, 250 }, ExternalCallHelper.IntPtr2Bytes(memory + 2, 2));
            }
            finally
            {
                Marshal.FreeHGlobal(memory);
            }
        }
    }

    public class AppLocalizationServiceTests
    {
        [Fact]
        public void GetLangGivesTheFallbackForAKeyWithNoText()
        {
            Assert.Equal("Lang_ParamGet", AppLocalizationService.GetLang("Lang_ParamGet"));
            Assert.Equal("（获取参数）", AppLocalizationService.GetLang("Lang_ParamGet", "（获取参数）"));
        }
    }
}
