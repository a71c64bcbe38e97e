// Stand-in for the vision platform's image data interfaces: an image handed over either as a
// managed buffer or as the name of a shared-memory mapping (MemoryAddress).
namespace VMControls.RenderInterface
{
    public interface IImageData
    {
        /// <summary>"Gray8" or "Rgb24".</summary>
        string PixelFormat { get; }

        byte[] Buffer { get; set; }

        string MemoryAddress { get; }

        int Width { get; }

        int Height { get; }
    }

    /// <summary>An image that may be a class map, whose grey levels are shown in colours.</summary>
    public interface IImageDataExtern
    {
        bool NeedConvertColor { get; }

        void SetPixelFormat(string pixelFormat);
    }
}
