using System;
using System.Globalization;
using System.Text;

namespace Dorderix.Util
{
    /// <summary>
    /// Number parsing for rule and XML text, and the zero-terminated UTF-8 buffers the native SDK
    /// structures carry.
    /// </summary>
    public static class StringUtil
    {
        /// <summary>
        /// Decimal text, or hexadecimal with a 0x prefix: "26" and "0x1A" both give 26. Hexadecimal
        /// text is the raw bits of the type, so "0xFFFFFFFF" is -1 for ParseInt. Invalid or
        /// out-of-range text throws.
        /// </summary>
        public static int ParseInt(string value) { NumberStyles style = Style(ref value); return int.Parse(value, style, CultureInfo.InvariantCulture); }

        public static uint ParseUInt(string value) { NumberStyles style = Style(ref value); return uint.Parse(value, style, CultureInfo.InvariantCulture); }

        public static short ParseShort(string value) { NumberStyles style = Style(ref value); return short.Parse(value, style, CultureInfo.InvariantCulture); }

        public static ushort ParseUShort(string value) { NumberStyles style = Style(ref value); return ushort.Parse(value, style, CultureInfo.InvariantCulture); }

        public static byte ParseByte(string value) { NumberStyles style = Style(ref value); return byte.Parse(value, style, CultureInfo.InvariantCulture); }

        public static long ParseLong(string value) { NumberStyles style = Style(ref value); return long.Parse(value, style, CultureInfo.InvariantCulture); }

        public static ulong ParseULong(string value) { NumberStyles style = Style(ref value); return ulong.Parse(value, style, CultureInfo.InvariantCulture); }

        private static NumberStyles Style(ref string value)
        {
            value = value.Trim();
            if (!value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return NumberStyles.Integer;
            value = value.Substring(2);
            return NumberStyles.AllowHexSpecifier;
        }

        /// <summary>The number of UTF-8 bytes of the text.</summary>
        public static int ByteCount(string value)
        {
            return Encoding.UTF8.GetByteCount(value ?? "");
        }

        /// <summary>The UTF-8 text up to the first zero byte of a buffer: "ab\0cd" gives "ab".</summary>
        public static string UTF8GetString(byte[] data)
        {
            if (data == null)
                return "";
            int length = Array.IndexOf(data, (byte)0);
            return Encoding.UTF8.GetString(data, 0, length < 0 ? data.Length : length);
        }

        public static byte[] UTF8GetBytes(string value)
        {
            return Encoding.UTF8.GetBytes(value ?? "");
        }

        /// <summary>The UTF-8 bytes of the text followed by one zero byte.</summary>
        public static byte[] UTF8GetBytesPadZero(string value)
        {
            return UTF8GetBytesPadZero(UTF8GetBytes(value));
        }

        public static byte[] UTF8GetBytesPadZero(byte[] data)
        {
            byte[] result = new byte[data.Length + 1];
            Array.Copy(data, result, data.Length);
            return result;
        }

        /// <summary>
        /// A zero-filled buffer of the given length holding the UTF-8 text, cut so that at least
        /// one zero byte ends it.
        /// </summary>
        public static byte[] UTF8GetFixLenBytes(string value, int length)
        {
            byte[] data = UTF8GetBytes(value);
            byte[] result = new byte[length];
            Array.Copy(data, result, Math.Min(data.Length, length - 1));
            return result;
        }
    }
}
