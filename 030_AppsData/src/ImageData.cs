using System.Collections.Generic;
using System.Windows.Media;

namespace Apps.Data
{
    /// <summary>
    /// An image a module puts out: its pixels either in ImageBuffer or in the shared-memory
    /// mapping named by MemoryAddress.
    /// </summary>
    public class ImageData
    {
        /// <summary>The protocol codes of RGB8 and Mono8 (GigE Vision pixel format names).</summary>
        const uint Rgb24ProtocolCode = 0x02180014;
        const uint Gray8ProtocolCode = 0x01080001;

        public int Width { get; set; }

        public int Height { get; set; }

        public PixelFormat PixelFormat { get; set; }

        public byte[] ImageBuffer { get; set; }

        public string MemoryAddress { get; set; }

        /// <summary>A class map, whose grey levels are shown in colours.</summary>
        public bool NeedConvertColor { get; set; }

        /// <summary>The label of the extra pixel information.</summary>
        public string PixelInfoLabel { get; set; }

        /// <summary>Extra information by pixel value, such as the name of each class of a class map.</summary>
        public Dictionary<string, string> PixelExtraInfo { get; } = new Dictionary<string, string>();

        /// <summary>The pixel format of a protocol code: Rgb24 for RGB8, Gray8 for Mono8 and any other.</summary>
        public static PixelFormat GetPixelFormatByProtocol(uint code)
        {
            return code == Rgb24ProtocolCode ? PixelFormats.Rgb24 : PixelFormats.Gray8;
        }

        /// <summary>The protocol code of a pixel format: RGB8 for Rgb24, Mono8 for any other.</summary>
        public static uint GetPixelFormatProtocolCode(PixelFormat pixelFormat)
        {
            return pixelFormat == PixelFormats.Rgb24 ? Rgb24ProtocolCode : Gray8ProtocolCode;
        }
    }
}
