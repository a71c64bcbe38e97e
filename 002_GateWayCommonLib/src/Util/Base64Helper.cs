using System.Text;

namespace GateWay.Util
{
    /// <summary>Byte sizes of the texts the gateway SDK carries as UTF-8.</summary>
    public static class Base64Helper
    {
        /// <summary>The number of bytes the text takes as UTF-8, e.g. 3 for "abc", 6 for two CJK characters.</summary>
        public static int ByteCount(string value)
        {
            return Encoding.UTF8.GetByteCount(value);
        }
    }
}
