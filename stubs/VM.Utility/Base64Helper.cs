using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

// Stand-in for the vision platform's VM.Utility.Base64Helper: texts and bytes to and from Base64
// (texts as UTF-8), and the MD5 of a stream's content.
namespace VM.Utility
{
    public static class Base64Helper
    {
        public static string String2Base64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        public static string Base64StringToString(string base64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }

        /// <summary>The UTF-8 bytes of the text a Base64 string holds.</summary>
        public static byte[] Base64ToBytesUTF8(string base64)
        {
            return Convert.FromBase64String(base64);
        }

        public static string Bytes2Base64(byte[] bytes)
        {
            return Convert.ToBase64String(bytes);
        }

        /// <summary>The MD5 of the whole stream as hex; null for no stream. The stream's position is kept.</summary>
        public static string GetMd5(Stream stream)
        {
            if (stream == null)
            {
                return null;
            }
            long position = stream.Position;
            stream.Position = 0;
            byte[] hash = MD5.HashData(stream);
            stream.Position = position;
            return Convert.ToHexString(hash);
        }
    }
}
