/*
 * Turns 8-bit gray or 24-bit RGB pixel data into a WPF WriteableBitmap for display. The pixels can
 * come from a managed array, a raw pointer, or a named shared-memory mapping whose 16-byte header
 * gives the data length and where the pixels start. Each instance caches one bitmap together with
 * its width, height and format; Init and InitImageSource rebuild it only when one of these changes
 * or the bitmap is null, and the Built* methods write into that same object and return it.
 * Scaling, cropping and gray-to-BGRA conversion use nearest-neighbour sampling, row by row with
 * Parallel.For, straight into the bitmap's back buffer between Lock and Unlock. A static colour
 * table maps class values in gray images to distinct colours, and GetClassImageGrayVal looks a
 * colour back up.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using DorderixExternalCall.Common;
using System.Windows.Controls;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Media.Imaging;
using VM.Utility;
using VMControls.RenderInterface;

namespace Apps.BaseData
{
    /// <summary>
    /// An instance holds one mutable bitmap, so concurrent calls on the same instance overwrite
    /// each other's state. WriteableBitmap is a DispatcherObject, so the Built* and Init methods
    /// must run on the thread that created the bitmap.
    /// </summary>
    public class Byte2ImageSource
    {
        /// <summary>
        /// The resize methods act only on NearestNeighbor; passing Bilinear leaves the destination
        /// buffer untouched.
        /// </summary>
        public enum Interpolation { NearestNeighbor, Bilinear }
        /// <summary>
        /// P/Invoke to the C runtime memcpy, used by Resize to copy whole unscaled rows; the caller
        /// must pass ranges that are valid and do not overlap.
        /// </summary>
        [DllImport("msvcrt.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void Memcpy(byte* dest, byte* src, int count);
        /// <summary>
        /// Bits in one channel; BitsPerPixel divided by this gives bytes per pixel: 1 for Gray8, 3
        /// for Rgb24, 4 for Bgra32.
        /// </summary>
        private const int bitsPerChannel = 8;
        /// <summary>
        /// Format, width and height of m_wbBitmap, compared against every request to decide whether
        /// the cached bitmap can be reused.
        /// </summary>
        private PixelFormat m_nPixelFormat = PixelFormats.Default;
        /// <summary>
        /// The single cached bitmap returned by all builders; it is null before the first
        /// successful initialisation, after Clear, and after a failed construction.
        /// </summary>
        private System.Windows.Media.Imaging.WriteableBitmap m_wbBitmap;
        private int m_nWidth;
        private int m_nHeight;

        /// <summary>
        /// Maps the format text reported by IImageData to a WPF format. Only "Rgb24" gives a colour
        /// format; any other name, including null, is treated as Gray8.
        /// </summary>
        public static PixelFormat StringToPixelFormat(string name)
        {
            switch (name)
            {
                case "Gray8":
                    return PixelFormats.Gray8;
                case "Rgb24":
                    return PixelFormats.Rgb24;
                default:
                    return PixelFormats.Gray8;
            }
        }

        public Byte2ImageSource()
        {
            
        }

        /// <summary>
        /// 清空当前对象内存，  销毁之前构建的WriteableBitmap对象
        /// </summary>
        public void Clear()
        {
            // Dropping the reference makes the next Init or Built* call see null and build a new
            // bitmap, even if the size and format are unchanged.
            m_wbBitmap = null;
        }

        /// <summary>
        /// 初始化BitMap , 先尝试使用，请使用 Init 集合
        /// </summary>
        /// <param name="nWidth"></param>
        /// <param name="nHeight"></param>
        /// <param name="npixelFormat"></param>
        /// <param name="palette"></param>
        public void InitImageSource(int nWidth, int nHeight, PixelFormat npixelFormat, BitmapPalette palette = null)
        {
            try
            {
                // A zero width or height returns here without touching any field, so the previous
                // bitmap and its cached size stay in place.
                if (nWidth == 0 || nHeight == 0)
                {
                    return;
                }
                // The size and format are stored before construction. If the constructor throws,
                // the fields already describe the new request while the bitmap is null, which
                // makes the next Init retry.
                this.m_nWidth = nWidth;
                this.m_nHeight = nHeight;
                m_nPixelFormat = npixelFormat;
                // At 96 DPI one bitmap pixel is one device-independent unit; palette matters only
                // for indexed formats.
                m_wbBitmap = new WriteableBitmap(nWidth, nHeight, 96, 96, npixelFormat, palette);
            }
            catch (Exception)
            {
                m_wbBitmap = null;
            }
        }

        /// <summary>
        /// 初始化，如果此时原先的视频画面已经构建，清除原先的画面，重新构建
        /// </summary>
        /// <returns>返回WriteableBitmap对象</returns>
        public System.Windows.Media.Imaging.WriteableBitmap Init(int nWidth, int nHeight, PixelFormat npixelFormat)
        {
            try
            {
                // The bitmap is rebuilt only when the width, height or format changes or no bitmap
                // exists. Otherwise the same object is returned, so anyone already holding it sees
                // later writes.
                if (nWidth != m_nWidth || nHeight != m_nHeight || npixelFormat != m_nPixelFormat || m_wbBitmap == null)
                {
                    // Negative sizes return null before any rebuild. A zero size reaches
                    // InitImageSource, which keeps the old bitmap, so the result is then the
                    // previous bitmap or null.
                    if (nWidth < 0 || nHeight < 0)
                    {
                        return null;
                    }
                    InitImageSource(nWidth, nHeight, npixelFormat);
                }
                return m_wbBitmap;
            }
            catch (Exception)
            {
                m_wbBitmap = null;
                return null;
            }
        }

        /// <summary>
        /// 初始化，如果此时原先的视频画面已经构建，清除原先的画面，重新构建
        /// </summary>
        /// <returns>返回WriteableBitmap对象</returns>
        public System.Windows.Media.Imaging.WriteableBitmap Init(int nWidth, int nHeight, PixelFormat npixelFormat, BitmapPalette palette)
        {
            try
            {
                // The palette is not part of this comparison, so a call that changes only the
                // palette keeps the existing bitmap and its old palette.
                if (nWidth != m_nWidth || nHeight != m_nHeight || npixelFormat != m_nPixelFormat || m_wbBitmap == null)
                {
                    if (nWidth < 0 || nHeight < 0)
                    {
                        return null;
                    }
                    InitImageSource(nWidth, nHeight, npixelFormat, palette);
                }
                return m_wbBitmap;
            }
            catch (Exception)
            {
                m_wbBitmap = null;
                return null;
            }
        }
        /// <summary>
        /// 图像显示，返回绑定到Image控件上的对象
        /// </summary>
        /// <param name="rawValues"></param>
        /// <param name="nWidth"></param>
        /// <param name="nHeight"></param>
        /// <param name="npixelFormats"></param>
        /// <returns></returns>
        public System.Windows.Media.ImageSource BuiltImageSource(byte[] rawValues, int nWidth, int nHeight, PixelFormat npixelFormats)
        {
            // Same reuse rule as Init; the length check below then runs against whatever bitmap
            // results.
            if (nWidth != m_nWidth || nHeight != m_nHeight || npixelFormats != m_nPixelFormat || m_wbBitmap == null)
            {
                if (nWidth < 0 || nHeight < 0)
                {
                    return null;
                }
                InitImageSource(nWidth, nHeight, npixelFormats);
            }
            try
            {
                // Null here means initialisation failed or was skipped because of a zero size.
                if (m_wbBitmap == null)
                {
                    return null;
                }
                // The array must hold exactly width × height × bytes per pixel with no row
                // padding; for example, 640 × 480 Gray8 needs 307200 bytes and 640 × 480 Rgb24
                // needs 921600. Computing in floating point keeps large products from overflowing
                // int, and a null array throws here and is caught as null.
                if (Math.Abs(rawValues.Length - (nWidth * 1.0 * nHeight * m_wbBitmap.Format.BitsPerPixel / 8)) > 0.1f)
                {
                    return null;
                }
                // The stride is the unpadded row size PixelWidth × bytes per pixel, which matches
                // the packed input. WritePixels handles locking and invalidation itself, so no
                // Lock is needed.
                m_wbBitmap.WritePixels(new Int32Rect(0, 0, nWidth, nHeight), rawValues, m_wbBitmap.PixelWidth * m_wbBitmap.Format.BitsPerPixel / 8, 0);
            }
            catch (Exception)
            {
                return null;
            }
            return m_wbBitmap;
        }

        /// <summary>
        /// A named memory mapping is used only when there is no managed Buffer; otherwise the
        /// Buffer is written at full size. With neither, null is returned.
        /// </summary>
        public System.Windows.Media.ImageSource BuiltImageSourceA(IImageData image)
        {
            if (image == null)
            {
                return null;
            }
            PixelFormat npixelFormats = StringToPixelFormat(image.PixelFormat);
            if (image.Buffer == null && !string.IsNullOrEmpty(image.MemoryAddress))
            {
                return BuiltImageSource(image.MemoryAddress, image.Width, image.Height, npixelFormats);
            }
            else if (image.Buffer != null)
            {
                return BuiltImageSource(image.Buffer, image.Width, image.Height, npixelFormats);
            }
            return null;
        }

        // 改造  采用内存映射方式
        /// <summary>
        /// 由外部图像转换为ImageSource用于视频显示
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public unsafe System.Windows.Media.ImageSource BuiltImageSourceA(IImageData image, int width, int height, int offSetXPixel = 0, int offSetYPixel = 0, int clipXPixel = 0, int clipYPixel = 0,  bool isDirect = false)
        {
            if (image == null)
            {
                return null;
            }
            // Images flagged for colour conversion first have their gray class values rewritten
            // into an RGB buffer. The format is read only after this step so that it can reflect
            // that conversion.
            IImageDataExtern ex = image as IImageDataExtern;
            if (ex != null && ex.NeedConvertColor)
            {
                CovertToClassImageSource(image);
            }
            PixelFormat npixelFormats = StringToPixelFormat(image.PixelFormat);
            // A target larger than the source in either direction is replaced by the source size
            // in both, so the image is never enlarged; for example, an 800 × 600 image requested
            // at 1024 × 500 is drawn at 800 × 600.
            if (image.Width < width || image.Height < height)
            {
                width = image.Width;
                height = image.Height;
            }
            if (width <= 0 || height <= 0 || offSetXPixel < 0 || offSetYPixel < 0 || clipXPixel < 0 || clipYPixel < 0)
            {
                return null;
            }
            // Zoom is source pixels per target pixel. Offsets and clip amounts arrive in source
            // pixels and are converted to target pixels by dividing by it.
            double zoomX = image.Width * 1.0 / width;
            double zoomY = image.Height * 1.0 / height;

            // Example: a 2000 × 1000 image shown at 1000 × 500 gives zoom 2 on both axes. An X
            // offset of 100 and an X clip of 200 become 50 and 100 target pixels, so restWidth is
            // 1000 − 50 − 100 = 850.
            var voffx = (int)(offSetXPixel / zoomX);
            var restWidth = width - voffx;
            var voffy = (int)(offSetYPixel / zoomY);
            var restHeight = height - voffy;
            var clipxpixels = (int)(clipXPixel / zoomX);
            restWidth -= clipxpixels;
            var clipypixels = (int)(clipYPixel / zoomY);
            restHeight -= clipypixels;

            // The bitmap covers only the visible part, restWidth × restHeight; a negative result
            // makes Init return null.
            WriteableBitmap bitmap = Init(restWidth, restHeight, npixelFormats);
            if (bitmap == null)
            {
                return null;
            }
            if (image.Buffer == null)
            {
                if (!string.IsNullOrEmpty(image.MemoryAddress))
                {
                    // Direct mode scales straight from the mapped view into the back buffer with
                    // no managed copy; its non-null result only signals success.
                    if (isDirect)
                    {
                        var res = GetImageBufferByFileNameDirectly(bitmap, width, height, image.MemoryAddress, image.Width, image.Height, npixelFormats, offSetXPixel, offSetYPixel, clipXPixel, clipYPixel, restWidth, restHeight);
                        if (res == null)
                        {
                            return null;
                        }
                        return bitmap;
                    }
                    // Otherwise the mapped pixels are copied into image.Buffer, so later calls
                    // with the same image reuse them instead of reopening the mapping.
                    image.Buffer = GetImageBufferByFileName(image.MemoryAddress, image.Width, image.Height, npixelFormats, false);
                }
                else return null;
            }
            if (image.Buffer == null)
            {
                return null;
            }

            // The buffer must be exactly packed: one byte per pixel for Gray8 and three for
            // anything else.
            int channel = npixelFormats == PixelFormats.Gray8 ? 1 : 3;
            if (image.Buffer.Length != image.Width * image.Height * channel)
            {
                return null;
            }
            // Between Lock and Unlock the back buffer may be written directly. fixed pins the
            // managed array so the raw pointer stays valid while Resize runs in parallel.
            bitmap.Lock();
            fixed (byte* pixels = image.Buffer)
            {
                // Resize takes the full target size to compute the scale, and restWidth ×
                // restHeight as the number of pixels it writes per row and the number of rows.
                Resize(pixels, (byte*)bitmap.BackBuffer, image.Width, image.Height, width, height, Interpolation.NearestNeighbor, npixelFormats, offSetXPixel, offSetYPixel, clipXPixel, clipYPixel, restWidth, restHeight);
            }

            // Marking the written rectangle dirty is what makes WPF redraw it after Unlock.
            if (restWidth > 0 && restHeight > 0)
            {
                bitmap.AddDirtyRect(new Int32Rect(0, 0, restWidth, restHeight));
            }
            bitmap.Unlock();
            return bitmap;
        }

        /// <summary>
        /// Reads a named file mapping made of a 16-byte header followed by pixel data, and scales
        /// the pixels straight into bmp's back buffer. The header holds the data length as an Int64
        /// in bytes 0–7, byte 8 must be zero, and bytes 14–15 hold an Int16 offset from the start
        /// of the mapping to the pixels. Every failure returns null, and success returns a one-byte
        /// array, so callers test only for null.
        /// </summary>
        private unsafe byte[] GetImageBufferByFileNameDirectly(WriteableBitmap bmp, int width, int height, string fileName, int nWidth, int nHeight, PixelFormat npixelFormats, int offSetXPixel = 0, int offSetYPixel = 0, int clipXPixel = 0, int clipYPixel = 0, int fwidth = 0, int fheight = 0)
        {
            int offset = 16;
            IntPtr hMapFile = IntPtr.Zero;
            IntPtr pPoint = IntPtr.Zero;
            try
            {
                {
                    // Only the header is mapped at first, because the size of the full view is
                    // unknown until its length field has been read.
                    byte[] buffer4Len = new byte[16];
                    long lenB = buffer4Len.Length;
                    hMapFile = MemoryHelper.OpenFileMapping(MemoryMappedFileRights.Read, false, fileName);
                    if (hMapFile == IntPtr.Zero)
                    {
                        return null;
                    }
                    pPoint = MemoryHelper.MapViewOfFile(hMapFile, MemoryMappedFileRights.Read, 0, 0, new IntPtr(lenB));
                    if (pPoint == IntPtr.Zero)
                    {
                        return null;
                    }
                    Marshal.Copy(pPoint, buffer4Len, 0, buffer4Len.Length);
                    // The header view is released before the second mapping, so the finally block
                    // has only the data view left to unmap.
                    if (pPoint != IntPtr.Zero)
                    {
                        MemoryHelper.UnmapViewOfFile(pPoint);
                        pPoint = IntPtr.Zero;
                    }
                    if (buffer4Len[8] != 0)
                    {
                        return null;
                    }
                    long lbuffer = BitConverter.ToInt64(buffer4Len, 0);
                    if (lbuffer < 0)
                    {
                        return null;
                    }
                    // The declared length must equal the packed source size; for example, 1920 ×
                    // 1080 Rgb24 must declare 6220800 bytes.
                    if (npixelFormats == PixelFormats.Gray8)
                    {
                        if (lbuffer != nWidth * nHeight)
                        {
                            return null;
                        }
                    }
                    else
                    {
                        if (lbuffer != nWidth * nHeight * 3)
                        {
                            return null;
                        }
                    }
                    offset = BitConverter.ToInt16(buffer4Len, 14);
                    // The second view covers the pixel offset plus the data, so every byte Resize
                    // reads lies inside the mapped range.
                    lenB = lbuffer + offset;
                    pPoint = MemoryHelper.MapViewOfFile(hMapFile, MemoryMappedFileRights.Read, 0, 0, new IntPtr(lenB));
                    if (pPoint == IntPtr.Zero)
                    {
                        return null;
                    }
                    byte[] buffer = null;
                    if (m_wbBitmap == null)
                    {
                        return null;
                    }
                    // This compares against the cached bitmap's bytes per pixel. It passes when
                    // the caller has just initialised that bitmap with the same format, as
                    // BuiltImageSourceA does.
                    if (lbuffer != nWidth * nHeight * (m_wbBitmap.Format.BitsPerPixel / 8))
                    {
                        return null;
                    }
                    if (offset < 0)
                    {
                        return null;
                    }
                    {
                        // The pixel pointer starts offset bytes into the view; the lock is taken
                        // before Resize writes into the back buffer.
                        var p = (byte*)(pPoint + offset);bmp.Lock();

                        Resize(p, (byte*)bmp.BackBuffer, nWidth, nHeight, width, height, Interpolation.NearestNeighbor, npixelFormats, offSetXPixel, offSetYPixel, clipXPixel, clipYPixel, fwidth, fheight);
                        if (fwidth > 0 && fheight > 0)
                        {
                            bmp.AddDirtyRect(new Int32Rect(0, 0, fwidth, fheight));
                        }
                        bmp.Unlock();
                        // A one-byte array signals success without copying any pixels.
                        buffer = new byte[1];
                    }
                    return buffer;
                }
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                // The views and the mapping handle are released on every path, so no pointer into
                // the mapping may be kept after this method returns.
                if (pPoint != IntPtr.Zero)
                {
                    MemoryHelper.UnmapViewOfFile(pPoint);
                }
                if (hMapFile != IntPtr.Zero)
                {
                    MemoryHelper.CloseHandle(hMapFile);
                }
            }
        }

        /// <summary>
        /// 由外部图像转换为ImageSource用于视频显示
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public unsafe System.Windows.Media.ImageSource BuiltBgraImageSource(IImageData image, int width, int height, byte transparency)
        {
            if (image == null)
            {
                return null;
            }
            // Same rule as BuiltImageSourceA: a target larger than the source in either direction
            // falls back to the full source size.
            if (image.Width < width || image.Height < height)
            {
                width = image.Width;
                height = image.Height;
            }

            // The output is always Bgra32 at the target size, whatever the source format.
            WriteableBitmap bitmap = Init(width, height, PixelFormats.Bgra32);
            if (bitmap == null)
            {
                return null;
            }
            PixelFormat npixelFormats = StringToPixelFormat(image.PixelFormat);
            if (image.Buffer == null)
            {
                if (!string.IsNullOrEmpty(image.MemoryAddress))
                {
                    // With four arguments this call resolves to the static overload. That overload
                    // copies the mapped pixels without consulting the cached bitmap and returns
                    // null when MemoryHelper.Is64 is false.
                    image.Buffer = GetImageBufferByFileName(image.MemoryAddress, image.Width, image.Height, npixelFormats);
                }
                else return null;
            }
            if (image.Buffer == null)
            {
                return null;
            }
            int channel = npixelFormats == PixelFormats.Gray8 ? 1 : 3;
            if (image.Buffer.Length != image.Width * image.Height * channel)
            {
                return null;
            }
            // Class values are converted to colours pixel by pixel inside ResizeToBGRA; the image
            // buffer itself is not rewritten.
            bool needConvertColor = (image as IImageDataExtern)?.NeedConvertColor ?? false;
            bitmap.Lock();
            fixed (byte* pixels = image.Buffer)
            {
                ResizeToBGRA(pixels, (byte*)bitmap.BackBuffer, image.Width, image.Height, width, height, Interpolation.NearestNeighbor, npixelFormats, needConvertColor, transparency);
            }
            // The whole target area is marked dirty because every pixel was rewritten.
            bitmap.AddDirtyRect(new Int32Rect(0, 0, width, height));
            bitmap.Unlock();
            return bitmap;
        }
        /// <summary>
        /// 灰度图BGRA编码图显示
        /// </summary>
        /// <param name="pixels"></param>
        /// <param name="bufferptr"></param>
        /// <param name="widthSource"></param>
        /// <param name="heightSource"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="interpolation"></param>
        /// <param name="pixelFormat"></param>
        private unsafe void ResizeToBGRA(byte* pixels, byte* bufferptr, int widthSource, int heightSource, int width, int height, Interpolation interpolation, PixelFormat pixelFormat, bool needConvertColor, byte transparency)
        {
            // The source's bytes per pixel come from its format; every output pixel is four bytes
            // in B, G, R, A order.
            int channelSource = pixelFormat.BitsPerPixel / bitsPerChannel;
            int channel = PixelFormats.Bgra32.BitsPerPixel / bitsPerChannel;
            int strideSource = widthSource * channelSource;
            // Rows are rounded up to a multiple of four bytes; for Bgra32 that is always width ×
            // 4, so 300 pixels give 1200 bytes.
            int stride = (int)Math.Ceiling(width * PixelFormats.Bgra32.BitsPerPixel / 32.0) * 4;
            double xs = widthSource * 1.0 / width;
            double ys = heightSource * 1.0 / height;
            // These are the source byte indices read for R, G and B. For Gray8 all three point at
            // the single gray byte, which is copied into every colour channel.
            int inc1 = 0, inc2 = 1, inc3 = 2;
            if (pixelFormat == PixelFormats.Gray8)
            {
                inc1 = 0; inc2 = 0; inc3 = 0;
            }
            if (interpolation == Interpolation.NearestNeighbor)
            {
              
                Parallel.For(0, height, y =>
                {
                    // Target row y samples source row (int)(ys × y); with 1000 source rows and 400
                    // target rows, ys is 2.5, so row 3 reads source row 7.
                    byte* src = pixels + (int)(ys * y) * strideSource;
                    byte* dest = bufferptr + y * stride;
                    double xx = 0;
                    byte* end = dest + width * channel;
                    for (byte* p = dest; p < end; p += channel)
                    {
                        byte* q = src + (int)xx * channelSource;
                        xx += xs;
                        byte gray = q[0];
                        byte alpha = transparency;
                        if (pixelFormat == PixelFormats.Gray8)
                        {
                            // Gray value 0 becomes fully transparent whatever transparency is; all
                            // other values keep the caller's alpha.
                            if (gray == 0) { alpha = 0; }
                            else if (needConvertColor)
                            {
                                // Non-zero class values take their table colour, or an opaque gray
                                // of the same value if not in the table, written in BGRA order.
                                var color = GetCategoryColor(gray);
                                p[0] = color.B;
                                p[1] = color.G;
                                p[2] = color.R;
                                p[3] = alpha;
                                continue;
                            }
                        }
                        // For Rgb24 sources the bytes are reordered from R, G, B to the B, G, R
                        // order of Bgra32.
                        p[0] = q[inc3];
                        p[1] = q[inc2];
                        p[2] = q[inc1];
                        p[3] = alpha;
                    }
                });
             
            }
        }

        /// <summary>
        /// 灰度图转换为分类图
        /// </summary>
        public void CovertToClassImageSource(IImageData image)
        {
            if (image == null)
            {
                return;
            }

            PixelFormat npixelFormats = StringToPixelFormat(image.PixelFormat);
            // Only Gray8 images are converted; any other format leaves the image untouched.
            if (npixelFormats == PixelFormats.Gray8)
            {
                if (image.Buffer == null)
                {
                    if (!string.IsNullOrEmpty(image.MemoryAddress))
                    {
                        image.Buffer = GetImageBufferByFileName(image.MemoryAddress, image.Width, image.Height, npixelFormats);
                    }
                    else return;
                }
                if (image.Buffer == null)
                {
                    return;
                }

                int channel = npixelFormats == PixelFormats.Gray8 ? 1 : 3;
                if (image.Buffer.Length != image.Width * image.Height * channel)
                {
                    return;
                }
                // The RGB output needs three bytes for each pixel.
                int pixelCount = image.Width * image.Height;
                int len = pixelCount * 3;
                byte[] newBuffer = new byte[len];
                // Pixels are processed in blocks of 5000 by Parallel.For; for example, 12001
                // pixels give 3 blocks, and the last block stops after index 12000 through the
                // bound check.
                int blockCount = (int)Math.Ceiling(pixelCount / 5000.0);
                Parallel.For(0, blockCount, i =>
                {
                    int startIndex = i * 5000;
                    int loop = startIndex + 5000;
                    for (int p = startIndex; p < loop; p++)
                    {
                        if (p >= pixelCount)
                        {
                            break;
                        }
                        byte gray = image.Buffer[p];
                        // Zero pixels are skipped and stay 0, 0, 0 from the zero-initialised
                        // array, which has the same value as the table's black entry for 0.
                        if (gray != 0)
                        {
                            var color = GetCategoryColor(gray);
                            int temp = 3 * p;
                            // Written in R, G, B order to match Rgb24.
                            newBuffer[temp] = color.R;
                            newBuffer[temp + 1] = color.G;
                            newBuffer[temp + 2] = color.B;
                        }
                    }
                });
                // The image itself is changed: Buffer now holds three bytes per pixel, and images
                // implementing IImageDataExtern are relabelled Rgb24 so their format matches the
                // new buffer.
                image.Buffer = newBuffer;
                (image as IImageDataExtern)?.SetPixelFormat("Rgb24");
            }
        }

        /// <summary>
        /// 获取分类图灰度值
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public int GetClassImageGrayVal(System.Drawing.Color color)
        {
            // Linear reverse lookup through ColorTable that returns the first key whose colour
            // compares equal, or -1. System.Drawing.Color equality also compares whether a colour
            // is a named one, so a black built from ARGB values does not match the key 0 entry,
            // which is stored as Color.Black.
            foreach (var item in ColorTable)
            {
                if (item.Value == color)
                {
                    return item.Key;
                }
            }
            return -1;
        }

        public unsafe System.Windows.Media.ImageSource BuiltRgbImageSource(IImageData image, int width = 0, int height = 0)
        {
            if (image == null)
            {
                return null;
            }
            PixelFormat npixelFormats = StringToPixelFormat(image.PixelFormat);
            if (image.Buffer == null)
            {
                if (!string.IsNullOrEmpty(image.MemoryAddress))
                {
                    image.Buffer = GetImageBufferByFileName(image.MemoryAddress, image.Width, image.Height, npixelFormats);
                }
                else return null;
            }
            if (image.Buffer == null)
            {
                return null;
            }

            // The buffer must be exactly packed: one byte per pixel for Gray8 and three otherwise.
            int channel = npixelFormats == PixelFormats.Gray8 ? 1 : 3;
            if (image.Buffer.Length != image.Width * image.Height * channel)
            {
                return null;
            }
            int pixelCount = image.Width * image.Height;
            int len = pixelCount * 3;
            byte[] newBuffer = null;

            // Gray class values become an RGB buffer through the colour table, with zero left
            // black; RGB input is used as is, without copying.
            if (npixelFormats == PixelFormats.Gray8)
            {
                newBuffer = new byte[len];
                try
                {
                    Parallel.For(0, pixelCount, i =>
                    {
                        byte gray = image.Buffer[i];
                        if (gray != 0)
                        {
                            var color = GetCategoryColor(gray);
                            int temp = 3 * i;
                            newBuffer[temp] = color.R;
                            newBuffer[temp + 1] = color.G;
                            newBuffer[temp + 2] = color.B;
                        }
                    });
                }
                catch { }
            }
            else
            {
                newBuffer = image.Buffer;
            }
            // A zero width or height means full source size through BuiltImageSource; otherwise
            // ResizeA scales the RGB data to width × height. Unlike the other builders, the target
            // size is not capped at the source size here, so the image can be enlarged.
            if (height == 0 || width == 0)
            {
                return BuiltImageSource(newBuffer, image.Width, image.Height, PixelFormats.Rgb24);
            }
            else
            {
                WriteableBitmap bitmap = Init(width, height, PixelFormats.Rgb24);
                if (bitmap == null)
                {
                    return null;
                }
                bitmap.Lock();
                fixed (byte* pixels = newBuffer)
                {
                    ResizeA(pixels, (byte*)bitmap.BackBuffer, image.Width, image.Height, width, height, Interpolation.NearestNeighbor, PixelFormats.Rgb24);
                }
                bitmap.AddDirtyRect(new Int32Rect(0, 0, width, height));
                bitmap.Unlock();
                return bitmap;
            }
        }

        public unsafe static void ResizeA(byte* pixels, byte* bufferptr, int widthSource, int heightSource, int width, int height, Interpolation interpolation, PixelFormat pixelFormat)
        {
            // Source rows are packed, while target rows are padded to four bytes; for example,
            // Rgb24 at width 101 gives ceil(101 × 24 / 32) × 4 = 304 bytes per row, of which 303
            // are used.
            int channel = pixelFormat.BitsPerPixel / bitsPerChannel;
            int strideSource = widthSource * pixelFormat.BitsPerPixel / 8;
            int stride = (int)Math.Ceiling(width * pixelFormat.BitsPerPixel / 32.0) * 4;
           
            // The float step factors can be above or below one, so this method both shrinks and
            // enlarges.
            float xs = widthSource * 1.0f / width;
            float ys = heightSource * 1.0f / height;

            if (interpolation == Interpolation.NearestNeighbor)
            {

                Parallel.For(0, height, y =>
                    {
                        // Nearest-neighbour row choice: target row y reads source row (int)(ys ×
                        // y); each parallel iteration writes only its own destination row.
                        byte* src = pixels + (int)(ys * y) * strideSource;
                        byte* dest = bufferptr + y * stride;
                        double xx = 0;
                        byte* end = dest + width * channel;
                        for (byte* p = dest; p < end; p += channel)
                        {
                            byte* q = src + (int)xx * channel;
                            xx += xs;
                            // Copies all bytes of the chosen pixel unchanged, so source and target
                            // must share the same format.
                            for (int j = 0; j < channel; j++)
                            {
                                p[j] = q[j];
                            }
                        }
                    });

            }
        }

        /// <summary>
        /// 灰度值获取颜色
        /// </summary>
        /// <param name="mono"></param>
        /// <returns></returns>
        private System.Drawing.Color GetCategoryColor(byte mono)
        {
            System.Drawing.Color color;
            // Values missing from ColorTable fall back to an opaque gray of the same value; with
            // the entries added by the static constructor, that covers 33 to 254.
            if (ColorTable.TryGetValue(mono, out color))
            {
                return color;
            }
            return System.Drawing.Color.FromArgb(255, mono, mono, mono);
        }

        /// <summary>
        /// Maps a class value to its display colour. It is filled once by the static constructor
        /// and shared by every instance and by the static helpers.
        /// </summary>
        public static Dictionary<byte, System.Drawing.Color> ColorTable = new Dictionary<byte, System.Drawing.Color>();
        /// <summary>
        /// Shade parameters for indices 0 to 7: Item1 is added to the hue in degrees, and Item2 and
        /// Item3 are the saturation and value passed to ColorFromHSV.
        /// </summary>
        public static Dictionary<int, Tuple<int, double, double>> OffsetTable = new Dictionary<int, Tuple<int, double, double>>();
        static Byte2ImageSource()
        {
            OffsetTable.Add(0, new Tuple<int, double, double>(0, 1, 1));
            OffsetTable.Add(1, new Tuple<int, double, double>(0, 1, 0.5));

            OffsetTable.Add(2, new Tuple<int, double, double>(35, 0.5, 1));
            OffsetTable.Add(3, new Tuple<int, double, double>(35, 0.5, 1));

            OffsetTable.Add(4, new Tuple<int, double, double>(17, 0.5, 0.5));
            OffsetTable.Add(5, new Tuple<int, double, double>(17, 0.5, 0.5));

            OffsetTable.Add(6, new Tuple<int, double, double>(53, 0.5, 0.5));
            OffsetTable.Add(7, new Tuple<int, double, double>(53, 0.5, 0.5));
            // Builds 32 class colours with keys 1 to 32. i picks one of four base hues 70 degrees
            // apart starting at 60, j picks one of eight shade variants, and key = j × 4 + i + 1.
            // Example: i = 0, j = 0 gives key 1 with hue 60, saturation 1 and value 1, which
            // ColorFromHSV turns into opaque 255, 255, 0.
            for (byte i = 0; i < 4; i++)
            {
                for (byte j = 0; j < 8; j++)
                {
                    ColorTable.Add((byte)(j * 4 + i + 1), ColorFromHSV(i * 70 + OffsetTable[j].Item1 + 60,
                        OffsetTable[j].Item2, OffsetTable[j].Item3));
                }
            }
            // Key 0 is black and key 255 is opaque pure green. Dictionary.Add throws on a
            // duplicate key, so these two keys must stay outside 1 to 32.
            ColorTable.Add(0, System.Drawing.Color.Black);
            ColorTable.Add(255, System.Drawing.Color.FromArgb(255, 0, 255, 0));
        }

        public static System.Drawing.Color ColorFromHSV(double hue, double saturation, double value)
        {
            // hi is the 60-degree sector of the hue and f the fraction within it; hues of 360 or
            // more wrap around through % 6.
            var hi = Convert.ToInt32(Math.Floor(hue / 60)) % 6;
            var f = hue / 60 - Math.Floor(hue / 60);

            // Saturation and value are expected in 0 to 1. The value is scaled to 0 to 255, and
            // Convert.ToInt32 rounds the channel values with halves going to the even number.
            value = value * 255;
            var v = Convert.ToInt32(value);
            var p = Convert.ToInt32(value * (1 - saturation));
            var q = Convert.ToInt32(value * (1 - f * saturation));
            var t = Convert.ToInt32(value * (1 - (1 - f) * saturation));

            // Worked example: hue 165, saturation 0.5, value 1 gives hi 2, f 0.75, v 255, p 128, q
            // 159 and t 223, so sector 2 returns R 128, G 255, B 223.
            if (hi == 0)
            {
                return System.Drawing.Color.FromArgb(255, v, t, p);
            }
            if (hi == 1)
            {
                return System.Drawing.Color.FromArgb(255, q, v, p);
            }
            if (hi == 2)
            {
                return System.Drawing.Color.FromArgb(255, p, v, t);
            }
            if (hi == 3)
            {
                return System.Drawing.Color.FromArgb(255, p, q, v);
            }
            if (hi == 4)
            {
                return System.Drawing.Color.FromArgb(255, t, p, v);
            }
            return System.Drawing.Color.FromArgb(255, v, p, q);
        }



        //使用最近邻插值方式绘制的图片，锯齿大没有平滑感，但是运行速度极快
        // WPF中BitmapImage使用双线性插值，win7双线性插值方式不支持操作WriteableBitmap
        /// <summary>
        /// 图像绘制适应 pictureBox 尺寸 (去除支持立柱功能)
        /// </summary>
        /// <param name="pixels">源图</param>
        /// <param name="bufferptr">目标指针</param>
        /// <param name="widthSource">源宽度</param>
        /// <param name="heightSource">源高度</param>
        /// <param name="width">PictureBox宽度</param>
        /// <param name="height">PictureBox高度</param>
        /// <param name="interpolation">插值方式</param>
        /// <param name="pixelFormat">格式</param>
        public unsafe static void Resize(byte* pixels, byte* bufferptr, int widthSource, int heightSource, int width, int height, Interpolation interpolation, PixelFormat pixelFormat,
            int offx = 0, int offy = 0, int clipXPixel = 0, int clipYPixel = 0, int fwidth = 0, int fheight = 0)
        {
            // channel is bytes per pixel. The destination stride is computed from fwidth, the
            // visible width, and padded to four bytes to line up with the rows of the fwidth-wide
            // bitmap being written.
            int channel = pixelFormat.BitsPerPixel / bitsPerChannel;
            int strideSource = widthSource * channel;
            int stride = (int)Math.Ceiling(fwidth * pixelFormat.BitsPerPixel / 32.0) * 4;
            // The scale factors use the full target size, not fwidth or fheight, so cropping does
            // not change the zoom.
            double xs = widthSource * 1.0 / width;
            double ys = heightSource * 1.0 / height;
            if (interpolation == Interpolation.NearestNeighbor)
            {               
                int dlen = fwidth * channel;

                // Offsets are snapped down to a whole number of target pixels, expressed in source
                // pixels; for example, xs 2 and offx 5 give floor(2.5) × 2 = 4.
                offx = (int)(Math.Floor(offx / xs) * xs);
                offy = (int)(Math.Floor(offy / ys) * ys);


                // Start of the visible area in the source, offx columns and offy rows in; every
                // target row is sampled relative to this point.
                var pixels_offx_channel = pixels + offx * channel + offy * strideSource;
                // With no horizontal scaling each row is one contiguous block, so it is copied
                // with memcpy; vertical scaling still applies through ys.
                if (xs == 1)
                {
                    // Only fheight rows of fwidth pixels are written; rows run in parallel, and
                    // each one touches only its own destination row.
                    Parallel.For(0, fheight, y =>
                    {
                        byte* src = pixels_offx_channel + (int)(ys * y) * strideSource;
                        Memcpy(bufferptr + y * stride, src, dlen);
                    });
                }
                else
                {
                    Parallel.For(0, fheight, y =>
                    {
                        byte* src = pixels_offx_channel + (int)(ys * y) * strideSource;
                        byte* dest = bufferptr + y * stride;
                        double xx = 0;
                        byte* end = dest + dlen;
                        byte* p = dest;
                        while (p < end)
                        {
                            // Same nearest-neighbour column stepping as ResizeA, copying channel
                            // bytes for each pixel.
                            byte* q = src + (int)xx * channel;
                            xx += xs;
                            for (int j = 0; j < channel; j++)
                            {
                                p[j] = q[j];
                            }
                            p = p + channel;
                        }
                    });
                }
               
            }
        }

        /// <summary>
        /// 图像显示，返回绑定到Image控件上的对象
        /// </summary>
        /// <param name="imageData"></param>
        /// <returns></returns>
        public System.Windows.Media.ImageSource BuiltImageSource(IntPtr imageData, int dataLenth, int nWidth, int nHeight, PixelFormat npixelFormats)
        {
            if (nWidth != m_nWidth || nHeight != m_nHeight || npixelFormats != m_nPixelFormat || m_wbBitmap == null)
            {
                if (nWidth < 0 || nHeight < 0)
                {
                    return null;
                }
                InitImageSource(nWidth, nHeight, npixelFormats);
            }
            try
            {
                if (m_wbBitmap != null)
                {
                    // dataLenth is taken as the size of the source buffer, and the stride is the
                    // unpadded row size. Exceptions are swallowed and the cached bitmap is still
                    // returned, so after a failed copy it shows its previous content.
                    m_wbBitmap.WritePixels(new Int32Rect(0, 0, nWidth, nHeight), imageData, dataLenth, m_wbBitmap.PixelWidth * m_wbBitmap.Format.BitsPerPixel / 8);
                }
            }
            catch { }
            return m_wbBitmap;
        }

        public System.Windows.Media.ImageSource BuiltImageSource(string fileName, int nWidth, int nHeight, PixelFormat npixelFormats)
        {
            if (nWidth != m_nWidth || nHeight != m_nHeight || npixelFormats != m_nPixelFormat || m_wbBitmap == null)
            {
                if (nWidth < 0 || nHeight < 0)
                {
                    return null;
                }
                InitImageSource(nWidth, nHeight, npixelFormats);
            }
            // The isDirect overload writes the mapped pixels straight into m_wbBitmap, and its
            // return value is ignored; after any failure the bitmap is returned with its previous
            // content.
            GetImageBufferByFileName(fileName, nWidth, nHeight, npixelFormats, true);
            return m_wbBitmap;
        }

        /// <summary>
        /// Instance overload, chosen when isDirect is passed explicitly. It reads the same header
        /// layout as GetImageBufferByFileNameDirectly and needs m_wbBitmap initialised with a
        /// matching format. With isDirect true it writes into that bitmap and returns null even on
        /// success; with false it returns the pixel bytes as an array.
        /// </summary>
        public byte[] GetImageBufferByFileName(string fileName, int nWidth, int nHeight, PixelFormat npixelFormats, bool isDirect = true)
        {
            int offset = 16;
            IntPtr hMapFile = IntPtr.Zero;
            IntPtr pPoint = IntPtr.Zero;
            try
            {
                // 64-bit processes read the length as an Int64 from bytes 0–7; the other branch
                // reads an Int32 from bytes 0–3 and otherwise follows the same steps.
                if (MemoryHelper.Is64)
                {
                    byte[] buffer4Len = new byte[16];
                    long lenB = buffer4Len.Length;
                    hMapFile = MemoryHelper.OpenFileMapping(MemoryMappedFileRights.Read, false, fileName);
                    if (hMapFile == IntPtr.Zero)
                    {
                        return null;
                    }
                    pPoint = MemoryHelper.MapViewOfFile(hMapFile, MemoryMappedFileRights.Read, 0, 0, new IntPtr(lenB));
                    if (pPoint == IntPtr.Zero)
                    {
                        return null;
                    }
                    Marshal.Copy(pPoint, buffer4Len, 0, buffer4Len.Length);
                    if (pPoint != IntPtr.Zero)
                    {
                        MemoryHelper.UnmapViewOfFile(pPoint);
                        pPoint = IntPtr.Zero;
                    }
                    if (buffer4Len[8] != 0)
                    {
                        return null;
                    }
                    long lbuffer = BitConverter.ToInt64(buffer4Len, 0);
                    if (lbuffer < 0)
                    {
                        return null;
                    }
                    if (npixelFormats == PixelFormats.Gray8)
                    {
                        // Long arithmetic keeps large width × height products from overflowing
                        // before the comparison.
                        if (lbuffer != nWidth * (long)nHeight)
                        {
                            return null;
                        }
                    }
                    else
                    {
                        if (lbuffer != nWidth * (long)nHeight * 3)
                        {
                            return null;
                        }
                    }
                    offset = BitConverter.ToInt16(buffer4Len, 14);
                    lenB = lbuffer + offset;
                    pPoint = MemoryHelper.MapViewOfFile(hMapFile, MemoryMappedFileRights.Read, 0, 0, new IntPtr(lenB));
                    if (pPoint == IntPtr.Zero)
                    {
                        return null;
                    }
                    byte[] buffer = null;
                    if (m_wbBitmap == null)
                    {
                        return null;
                    }
                    if (lbuffer != nWidth * (long)nHeight * (m_wbBitmap.Format.BitsPerPixel / 8))
                    {
                        return null;
                    }
                    if (offset < 0)
                    {
                        return null;
                    }
                    // WritePixels reads from the mapped view here, before finally unmaps it.
                    if (isDirect)
                    {
                        m_wbBitmap.WritePixels(new Int32Rect(0, 0, nWidth, nHeight), pPoint + offset, (int)lbuffer, m_wbBitmap.PixelWidth * m_wbBitmap.Format.BitsPerPixel / 8);
                    }
                    else
                    {
                        // The conversion has to happen here, while the view is still mapped,
                        // because finally unmaps it as soon as the method returns.
                        buffer = ExternalCallHelper.IntPtr2Bytes(pPoint + offset, (int)lbuffer);
                    }
                    return buffer;
                }
                else
                {
                    byte[] buffer4Len = new byte[16];
                    int lenB = buffer4Len.Length;
                    hMapFile = MemoryHelper.OpenFileMapping(MemoryMappedFileRights.Read, false, fileName);
                    if (hMapFile == IntPtr.Zero)
                    {
                        return null;
                    }
                    pPoint = MemoryHelper.MapViewOfFile(hMapFile, MemoryMappedFileRights.Read, 0, 0, new IntPtr(lenB));
                    if (pPoint == IntPtr.Zero)
                    {
                        return null;
                    }
                    Marshal.Copy(pPoint, buffer4Len, 0, buffer4Len.Length);
                    if (pPoint != IntPtr.Zero)
                    {
                        MemoryHelper.UnmapViewOfFile(pPoint);
                        pPoint = IntPtr.Zero;
                    }
                    if (buffer4Len[8] != 0)
                    {
                        return null;
                    }
                    // On this branch the length and all size products are int, so a declared
                    // length must fit in 32 bits.
                    int lbuffer = BitConverter.ToInt32(buffer4Len, 0);
                    if (lbuffer < 0)
                    {
                        return null;
                    }
                    if (npixelFormats == PixelFormats.Gray8)
                    {
                        if (lbuffer != nWidth * nHeight)
                        {
                            return null;
                        }
                    }
                    else
                    {
                        if (lbuffer != nWidth * nHeight * 3)
                        {
                            return null;
                        }
                    }
                    offset = BitConverter.ToInt16(buffer4Len, 14);
                    lenB = lbuffer + offset;
                    pPoint = MemoryHelper.MapViewOfFile(hMapFile, MemoryMappedFileRights.Read, 0, 0, new IntPtr(lenB));
                    if (pPoint == IntPtr.Zero)
                    {
                        return null;
                    }
                    byte[] buffer = null;
                    if (m_wbBitmap == null)
                    {
                        return null;
                    }
                    if (lbuffer != nWidth * nHeight * (m_wbBitmap.Format.BitsPerPixel / 8))
                    {
                        return null;
                    }
                    if (offset < 0)
                    {
                        return null;
                    }
                    if (isDirect)
                    {
                        m_wbBitmap.WritePixels(new Int32Rect(0, 0, nWidth, nHeight), pPoint + offset, lbuffer, m_wbBitmap.PixelWidth * m_wbBitmap.Format.BitsPerPixel / 8);
                    }
                    else
                    {
                        buffer = ExternalCallHelper.IntPtr2Bytes(pPoint + offset, lbuffer);
                    }
                    return buffer;
                }
            }
            catch
            {
                return null;
            }
            finally
            {
                if (pPoint != IntPtr.Zero)
                {
                    MemoryHelper.UnmapViewOfFile(pPoint);
                }
                if (hMapFile != IntPtr.Zero)
                {
                    MemoryHelper.CloseHandle(hMapFile);
                }
            }
        }

        /// <summary>
        /// Static copy-only reader used by the four-argument calls. It checks the header against
        /// the requested size and format but not against any bitmap, and returns null when
        /// MemoryHelper.Is64 is false.
        /// </summary>
        public static byte[] GetImageBufferByFileName(string fileName, int nWidth, int nHeight, PixelFormat npixelFormats)
        {
            int offset = 16;
            IntPtr hMapFile = IntPtr.Zero;
            IntPtr pPoint = IntPtr.Zero;
            try
            {
                if (MemoryHelper.Is64)
                {
                    byte[] buffer4Len = new byte[16];
                    long lenB = buffer4Len.Length;
                    hMapFile = MemoryHelper.OpenFileMapping(MemoryMappedFileRights.Read, false, fileName);
                    if (hMapFile == IntPtr.Zero)
                    {
                        return null;
                    }
                    pPoint = MemoryHelper.MapViewOfFile(hMapFile, MemoryMappedFileRights.Read, 0, 0, new IntPtr(lenB));
                    if (pPoint == IntPtr.Zero)
                    {
                        return null;
                    }
                    Marshal.Copy(pPoint, buffer4Len, 0, buffer4Len.Length);
                    if (pPoint != IntPtr.Zero)
                    {
                        MemoryHelper.UnmapViewOfFile(pPoint);
                        pPoint = IntPtr.Zero;
                    }
                    if (buffer4Len[8] != 0)
                    {
                        return null;
                    }
                    long lbuffer = BitConverter.ToInt64(buffer4Len, 0);
                    if (lbuffer < 0)
                    {
                        return null;
                    }
                    if (npixelFormats == PixelFormats.Gray8)
                    {
                        if (lbuffer != nWidth * (long)nHeight)
                        {
                            return null;
                        }
                    }
                    else
                    {
                        if (lbuffer != nWidth * (long)nHeight * 3)
                        {
                            return null;
                        }
                    }
                    offset = BitConverter.ToInt16(buffer4Len, 14);
                    lenB = lbuffer + offset;
                    pPoint = MemoryHelper.MapViewOfFile(hMapFile, MemoryMappedFileRights.Read, 0, 0, new IntPtr(lenB));
                    if (pPoint == IntPtr.Zero)
                    {
                        return null;
                    }
                    if (offset < 0)
                    {
                        return null;
                    }
                    // The copy length is recomputed from the size and format; after the checks
                    // above it equals lbuffer.
                    if (npixelFormats == PixelFormats.Gray8)
                    {
                        lenB = nWidth * (long)nHeight;
                    }
                    else
                    {
                        lenB = nWidth * (long)nHeight * 3;
                    }
                    return ExternalCallHelper.IntPtr2Bytes(pPoint + offset, (int)lenB);

                }
                return null;
            }
            catch
            {
                return null;
            }
            finally
            {
                if (pPoint != IntPtr.Zero)
                {
                    MemoryHelper.UnmapViewOfFile(pPoint);
                }
                if (hMapFile != IntPtr.Zero)
                {
                    MemoryHelper.CloseHandle(hMapFile);
                }
            }
        }

        /// <summary>
        /// 图像显示，返回绑定到Image控件上的对象
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public System.Windows.Media.ImageSource BuiltImageSource(IImageData image)
        {
            PixelFormat npixelFormats = StringToPixelFormat(image.PixelFormat);
            int channel = npixelFormats == PixelFormats.Gray8 ? 1 : 3;

            // This overload never reads a memory mapping, so image and image.Buffer must be
            // non-null, and the buffer must be packed to exactly width × height × channels.
            if (image.Buffer.Length != image.Width * image.Height * channel)
            {
                return null;
            }
            // Same reuse rule as Init, keyed on the image's own size and format.
            if (image.Width != m_nWidth || image.Height != m_nHeight || npixelFormats != m_nPixelFormat || m_wbBitmap == null)
            {
                if (image.Width < 0 || image.Height < 0)
                {
                    return null;
                }
                InitImageSource(image.Width, image.Height, npixelFormats);
            }
            try
            {
                if (m_wbBitmap != null)
                {
                    // Full-size write with the unpadded row size as stride; any exception gives
                    // null instead of the bitmap.
                    m_wbBitmap.WritePixels(new Int32Rect(0, 0, image.Width, image.Height), image.Buffer, m_wbBitmap.PixelWidth * m_wbBitmap.Format.BitsPerPixel / 8, 0);
                }
            }
            catch (Exception)
            {
                return null;
            }
            return m_wbBitmap;
        }

    }
}
