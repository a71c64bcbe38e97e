/*
 * Turns raw pixel data into WPF ImageSource objects backed by one cached WriteableBitmap per
 * instance. The data can come from managed arrays, from unmanaged memory or from named
 * shared-memory mappings. Most Built* methods first make the cached bitmap match the requested
 * size and pixel format, recreating it through InitImageSource when it does not. They then fill it
 * either with WritePixels or by locking it and copying scaled rows into its back buffer with
 * Resize. Mapped data is read by mapping a 16-byte header, checking the stated length against
 * width and height, then mapping header plus pixels. Gray8 category values can be recoloured
 * through a static table of 32 HSV-derived colours.
 */
using Apps.Data;
using DorderixExternalCall.Common;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Color = System.Drawing.Color;

namespace LanvoTo.ImageView
{
    /// <summary>
    /// Each instance owns one cached bitmap and its recorded size and format, and nothing here
    /// synchronises access to that state. The static colour tables are shared by all instances.
    /// </summary>
    public class Byte2ImageSource
    {
        /// <summary>
        /// Every caller in this class passes NearestNeighbor.
        /// </summary>
        public enum Interpolation { NearestNeighbor, Bilinear }

        /// <summary>
        /// The single bitmap that every Built* method fills and returns, so an ImageSource handed
        /// out earlier shows whatever the latest call wrote into it.
        /// </summary>
        WriteableBitmap m_wbBitmap;
        #region for control
        /// <summary>
        /// Dropping the bitmap forces the next Init or Built* call to create a new one, because
        /// each reuse test also recreates when the bitmap is null, even if the recorded size and
        /// format still match.
        /// </summary>
        public void Clear()
        {
            m_wbBitmap = null;
        }
        #endregion

        #region for ui
        /// <summary>
        /// Filled once by the static constructor with keys 1 to 32 and only read afterwards,
        /// through GetCategoryColor.
        /// </summary>
        public static Dictionary<byte, Color> ColorTable = new Dictionary<byte, Color>();
        /// <summary>
        /// Indexed by the column j of the static constructor: Item1 is added to the hue, Item2 is
        /// the saturation and Item3 the value passed to ColorFromHSV. Rows 2-3, 4-5 and 6-7 are
        /// identical pairs, so for the same i they yield identical colours under different keys.
        /// </summary>
        public static Dictionary<int, Tuple<int, double, double>> OffsetTable = new Dictionary<int, Tuple<int, double, double>>
        {
            {0,Tuple.Create(0,1.0,1.0) },
            {1,Tuple.Create(0,1.0,0.5) },
            {2,Tuple.Create(35,0.5,1.0) },
            {3,Tuple.Create(35,0.5,1.0) },
            {4,Tuple.Create(17,0.5,0.5) },
            {5,Tuple.Create(17,0.5,0.5) },
            {6,Tuple.Create(53,0.5,0.5) },
            {7,Tuple.Create(53,0.5,0.5) }
        };

        /// <summary>
        /// Size and format given to the last InitImageSource call with non-zero dimensions,
        /// compared with each request to decide whether the cached bitmap can be reused. They are
        /// set before the bitmap is built, so after a failed build they can match while the bitmap
        /// is null. That is why every reuse test also checks for null.
        /// </summary>
        private int m_nWidth = 0;
        private int m_nHeight = 0;
        private System.Windows.Media.PixelFormat m_nPixelFormat = System.Windows.Media.PixelFormats.Default;

        public Byte2ImageSource()
        {
        }

        /// <summary>
        /// Builds 32 colours under key j*4 + i + 1 with i in 0..3 and j in 0..7, so the keys run 1
        /// to 32 with no gaps or repeats. Hue is i*70 + Item1 + 60: key 1 (i=0, j=0) gets hue 60,
        /// saturation 1 and value 1, giving yellow (255, 255, 0). The largest hue, 3*70 + 53 + 60 =
        /// 323, stays below 360, so no colour wraps around the circle.
        /// </summary>
        static Byte2ImageSource()
        {
            for (byte i = 0; i < 4; i++)
            {
                for (byte j = 0; j < 8; j++)
                {
                    ColorTable.Add((byte)(j * 4 + i + 1),
                        ColorFromHSV(i * 70 + OffsetTable[j].Item1 + 60, OffsetTable[j].Item2, OffsetTable[j].Item3));
                }
            }
        }

        /// <summary>
        /// HSV to RGB with hue in degrees and saturation and value in 0..1; alpha is always 255. hi
        /// picks the 60-degree sector and f the position inside it; v, p, q and t are the channel
        /// levels, rounded by Convert.ToInt32 (ties to even). Example: hue 130, s 0.5, v 1 gives hi
        /// 2, f ≈ 0.167, p = 127.5 rounded to 128, t ≈ 148.75 rounded to 149, so the result is
        /// (128, 255, 149).
        /// </summary>
        public static Color ColorFromHSV(double hue, double saturation, double value)
        {
            // The % 6 folds hues of 360 and above back into sector 0; a negative hue gives a
            // negative hi and falls through to the last branch.
            int hi = Convert.ToInt32(Math.Floor(hue / 60)) % 6;
            double f = hue / 60 - Math.Floor(hue / 60);
            value = value * 255;
            int v = Convert.ToInt32(value);
            int p = Convert.ToInt32(value * (1 - saturation));
            int q = Convert.ToInt32(value * (1 - f * saturation));
            int t = Convert.ToInt32(value * (1 - (1 - f) * saturation));

            if (hi == 0)
                return System.Drawing.Color.FromArgb(255, v, t, p);
            else if (hi == 1)
                return System.Drawing.Color.FromArgb(255, q, v, p);
            else if (hi == 2)
                return System.Drawing.Color.FromArgb(255, p, v, t);
            else if (hi == 3)
                return System.Drawing.Color.FromArgb(255, p, q, v);
            else if (hi == 4)
                return System.Drawing.Color.FromArgb(255, t, p, v);
            else
                return System.Drawing.Color.FromArgb(255, v, p, q);
        }


        /// <summary>
        /// Copies a tightly packed source image, with rows of widthSource*channel bytes, into a
        /// width x height destination whose rows are padded to a multiple of 4 bytes. The caller
        /// must supply a source of heightSource such rows and a destination large enough for height
        /// padded rows, and keep both pinned or locked for the call.
        /// </summary>
        public static unsafe void Resize(
     byte* pixels, byte* bufferptr, int widthSource, int heightSource, int width, int height, Interpolation interpolation, System.Windows.Media.PixelFormat pixelFormat)
        {
            BufferInfo bi = new BufferInfo();
            bi.pixels = pixels;
            bi.bufferptr = bufferptr;
            // Bytes per pixel: 1 for Gray8, 3 for Rgb24, 4 for Bgra32.
            bi.channel = pixelFormat.BitsPerPixel / 8;
            bi.strideSource = widthSource * pixelFormat.BitsPerPixel / 8;
            // The destination stride rounds up to whole 32-bit words: width 3 in Rgb24 is 72 bits,
            // 2.25 words, rounded to 3 words, giving 12 bytes. The source stride for the same
            // width stays 9 bytes.
            bi.stride = (int)(Math.Ceiling((double)width * pixelFormat.BitsPerPixel / 32) * 4);
            // Source pixels per destination pixel. Shrinking 400 to 200 gives 2, so destination
            // pixel k reads source pixel 2k. Enlarging 100 to 300 gives about 0.333, so each
            // source pixel is repeated about three times.
            bi.xs = (float)widthSource / width;
            bi.ys = (float)heightSource / height;

            bool nearestNeighbor = interpolation == Interpolation.NearestNeighbor;
            if (nearestNeighbor)
            {
                int dlen = width * bi.channel;
                // Each task reads from one source row and writes only its own destination row, so
                // the rows can run in parallel without locking. Bytes beyond dlen in a padded
                // destination row are never written.
                Parallel.For(0, height,
                    y =>
                    {
                        // The int cast truncates, so destination row y reads source row floor(y *
                        // ys); when ys is below 1, neighbouring destination rows reuse the same
                        // source row.
                        byte* p0 = bi.pixels + (int)(bi.ys * y) * bi.strideSource;
                        byte* p1 = bi.bufferptr + y * bi.stride;
                        // sx accumulates the horizontal scale, and each pixel copies channel bytes
                        // from the source column sx truncates to. The loop stops once dlen bytes
                        // of the row have been written.
                        double sx = 0;
                        byte* q = p1 + dlen;
                        while (p1 < q)
                        {
                            byte* p = p0 + (int)sx * bi.channel;
                            sx += bi.xs;
                            for (int c = 0; c < bi.channel; c++)
                                p1[c] = p[c];
                            p1 += bi.channel;
                        }
                    });
            }
        }


        /// <summary>
        /// Mapping reader that takes the pixel length from the first 4 bytes and expects the pixels
        /// at a fixed 16-byte offset. It requires the cached bitmap to exist and match that length
        /// even when the target is bmp. With isDirect the pixels go unscaled into the cached bitmap
        /// and null is returned. Otherwise they are scaled into bmp's back buffer and a one-byte
        /// array is returned, so only the non-direct path reports success by a non-null result.
        /// </summary>
        public unsafe byte[] GetImageBufferByFileNameT(WriteableBitmap bmp, int width, int height, string fileName, int nWidth, int nHeight, System.Windows.Media.PixelFormat npixelFormats, bool isDirect = true)
        {
            int offset = 16;
            try
            {
                byte[] headBuffer = new byte[4];
                uint length = (uint)(headBuffer.Length);
                IntPtr fileMapping = MemoryHelper.OpenFileMapping((object)4, false, fileName);
                if (fileMapping == IntPtr.Zero)
                {
                    return null;
                }
                IntPtr mapViewAddress = MemoryHelper.MapViewOfFile(fileMapping, (object)4, 0, 0, (IntPtr)length);
                if (mapViewAddress == IntPtr.Zero)
                {
                    return null;
                }

                // Only the header is needed at this point, so the small view is released before
                // the full view is mapped.
                System.Runtime.InteropServices.Marshal.Copy(mapViewAddress, headBuffer, 0, headBuffer.Length);
                if (mapViewAddress != IntPtr.Zero)
                {
                    MemoryHelper.UnmapViewOfFile(mapViewAddress);
                }


                int imageLen = BitConverter.ToInt32(headBuffer, 0);

                if (imageLen < 0)
                    return null;
                if (npixelFormats == System.Windows.Media.PixelFormats.Gray8)
                {
                    if (imageLen != nWidth * nHeight)
                        return null;
                }
                else
                {
                    if (imageLen != nWidth * nHeight * 3)
                        return null;
                }
                // The second view spans header plus pixels, so the mapping must hold at least
                // imageLen + 16 bytes.
                length = (uint)(imageLen + offset);

                mapViewAddress = MemoryHelper.MapViewOfFile(fileMapping, (object)4, 0, 0, (IntPtr)length);
                if (mapViewAddress == IntPtr.Zero)
                {
                    return null;
                }
                byte[] imageBuffer = null;
                if (m_wbBitmap == null)
                    return null;

                // Together with the format check above, this passes only when the cached bitmap
                // has 1 or 3 bytes per pixel and matches the stated length.
                if (imageLen != nWidth * nHeight * (m_wbBitmap.Format.BitsPerPixel / 8))
                    return null;

                if (isDirect)
                {
                    // The stride is PixelWidth times bytes per pixel, so the mapped rows must be
                    // tightly packed and nWidth must equal the bitmap's width.
                    m_wbBitmap.WritePixels(new System.Windows.Int32Rect(0, 0, nWidth, nHeight), mapViewAddress + offset, imageLen, m_wbBitmap.PixelWidth * m_wbBitmap.Format.BitsPerPixel / 8);
                }
                else
                {
                    byte* t_Addr = ((byte*)(mapViewAddress + offset));
                    // Lock gives exclusive access to the back buffer; AddDirtyRect before Unlock
                    // tells WPF which area to redraw.
                    bmp.Lock();
                    Resize(t_Addr, (byte*)bmp.BackBuffer, nWidth, nHeight, width, height, Interpolation.NearestNeighbor, npixelFormats);
                    bmp.AddDirtyRect(new System.Windows.Int32Rect(0, 0, width, height));
                    bmp.Unlock();
                    // A one-element array serves only as a non-null success marker; the pixels
                    // already sit in bmp.
                    imageBuffer = new byte[1];
                }

                if (mapViewAddress != IntPtr.Zero)
                {
                    MemoryHelper.UnmapViewOfFile(mapViewAddress);
                }
                if (fileMapping != IntPtr.Zero)
                {
                    MemoryHelper.CloseHandle(fileMapping);
                }
                return imageBuffer;
            }
            catch (Exception ex)
            {
                return null;
            }
        }



        /// <summary>
        /// Produces a width x height Bgra32 image in the cached bitmap, giving each non-background
        /// pixel the alpha value transparency. Pixels come from image.ImageBuffer or, when that is
        /// null, from the mapping named by MemoryAddress through the static reader. The loaded
        /// bytes are stored back into image.ImageBuffer, so later calls on the same ImageData skip
        /// the mapping.
        /// </summary>
        public unsafe ImageSource BuiltBgraImageSource(ImageData image, int width, int height, byte transparency)
        {
            if (null == image)
                return null;
            // The bitmap is fetched before the image data is checked, so a call that returns null
            // further down may still have replaced the cached bitmap.
            WriteableBitmap bmp = Init(width, height, PixelFormats.Bgra32);
            if (null == bmp)
            {
                return null;
            }

            if (image.ImageBuffer == null)
            {
                if (!string.IsNullOrEmpty(image.MemoryAddress))
                {
                    image.ImageBuffer = GetImageBufferByFileName(image.MemoryAddress, image.Width, image.Height, image.PixelFormat);
                }
                else
                {
                    return null;
                }
            }

            if (image.ImageBuffer == null)
                return null;

            // Any format other than Gray8 is treated as 3 bytes per pixel, and a length mismatch
            // returns null before any pixel is converted.
            int channel = image.PixelFormat == PixelFormats.Gray8 ? 1 : 3;
            if (image.ImageBuffer.Length != image.Width * image.Height * channel)
                return null;
            int len = image.Width * image.Height;
            int allLen = len * 4;
            // A new array starts all zero, so Gray8 pixels with value 0 stay fully transparent
            // black in the output.
            byte[] allColor = new byte[allLen];
            if (image.PixelFormat == PixelFormats.Gray8)
            {
                for (int i = 0; i < len; ++i)
                {
                    if (0 != image.ImageBuffer[i])
                    {
                        // With NeedConvertColor, values 1 to 32 take table colours and other
                        // values keep their grey level; without it, the value is copied to B, G
                        // and R.
                        if (image.NeedConvertColor)
                        {
                            Color categoryColor = GetCategoryColor(image.ImageBuffer[i]);
                            allColor[4 * i] = categoryColor.B;
                            allColor[4 * i + 1] = categoryColor.G;
                            allColor[4 * i + 2] = categoryColor.R;
                            allColor[4 * i + 3] = transparency;
                        }
                        else
                        {
                            allColor[4 * i] = image.ImageBuffer[i];
                            allColor[4 * i + 1] = image.ImageBuffer[i];
                            allColor[4 * i + 2] = image.ImageBuffer[i];
                            allColor[4 * i + 3] = transparency;
                        }
                    }
                }
            }
            else
            {
                // Three-byte source pixels are read as R, G, B and written as B, G, R, A: source
                // (10, 20, 30) becomes B 30, G 20, R 10.
                for (int i = 0; i < len; ++i)
                {
                    allColor[4 * i] = image.ImageBuffer[3 * i + 2];
                    allColor[4 * i + 1] = image.ImageBuffer[3 * i + 1];
                    allColor[4 * i + 2] = image.ImageBuffer[3 * i];
                    allColor[4 * i + 3] = transparency;
                }
            }

            bmp.Lock();
            // fixed pins allColor so the garbage collector cannot move it while Resize reads it
            // through the raw pointer.
            fixed (byte* p = allColor)
            {
                Resize(p, (byte*)bmp.BackBuffer, image.Width, image.Height, width, height, Interpolation.NearestNeighbor, PixelFormats.Bgra32);
            }
            bmp.AddDirtyRect(new System.Windows.Int32Rect(0, 0, width, height));
            bmp.Unlock();

            return bmp;
        }
        /// <summary>
        /// Produces an Rgb24 image, recolouring Gray8 category values through the table and passing
        /// three-byte data through unchanged. With width or height left at 0, the image is written
        /// at its own size through BuiltImageSource(byte[]). Otherwise it is scaled into a width x
        /// height bitmap.
        /// </summary>
        public unsafe ImageSource BuiltRgbImageSource(ImageData image, int width = 0, int height = 0)
        {
            if (null == image)
                return null;
            if (image.ImageBuffer == null)
            {
                if (!string.IsNullOrEmpty(image.MemoryAddress))
                {
                    image.ImageBuffer = GetImageBufferByFileName(image.MemoryAddress, image.Width, image.Height, image.PixelFormat);
                }
                else
                {
                    return null;
                }
            }

            if (image.ImageBuffer == null)
                return null;

            int channel = image.PixelFormat == PixelFormats.Gray8 ? 1 : 3;
            if (image.ImageBuffer.Length != image.Width * image.Height * channel)
                return null;
            int len = image.Width * image.Height;
            int allLen = len * 3;
            byte[] allColor = null;
            if (image.PixelFormat == PixelFormats.Gray8)
            {
                // Zero values are skipped and stay black in the zeroed array; only R, G and B are
                // written, since Rgb24 has no alpha.
                allColor = new byte[allLen];
                // Any exception from the parallel loop is swallowed, and the partly filled array
                // is still displayed.
                try
                {
                    // ColorTable is only read here, so the parallel lookups share it without
                    // locking. A value with no entry (above 32) is drawn as grey.
                    System.Threading.Tasks.Parallel.For(0, len, i =>
                    {
                        byte value = image.ImageBuffer[i];
                        if (value != 0)
                        {
                            var categoryColor = GetCategoryColor(value);
                            int x = 3 * i;
                            allColor[x] = categoryColor.R;
                            allColor[x + 1] = categoryColor.G;
                            allColor[x + 2] = categoryColor.B;
                        }
                    });

                }
                catch
                {

                }
            }
            else
            {
                // The buffer is used as it is, so three-byte sources must already be in R, G, B
                // order.
                allColor = image.ImageBuffer;
            }
            if (height == 0 || width == 0)
            {
                return BuiltImageSource(allColor, image.Width, image.Height, PixelFormats.Rgb24);
            }

            WriteableBitmap bmp = Init(width, height, PixelFormats.Rgb24);
            if (null == bmp)
            {
                return null;
            }

            bmp.Lock();
            fixed (byte* p = allColor)
            {
                Resize(p, (byte*)bmp.BackBuffer, image.Width, image.Height, width, height, Interpolation.NearestNeighbor, PixelFormats.Rgb24);
            }
            bmp.AddDirtyRect(new System.Windows.Int32Rect(0, 0, width, height));
            bmp.Unlock();

            return bmp;
        }
        /// <summary>
        /// Keys 1 to 32 come from ColorTable. Any other value becomes an opaque grey of that level:
        /// 40 gives (40, 40, 40).
        /// </summary>
        private Color GetCategoryColor(byte mono)
        {
            if (ColorTable.ContainsKey(mono))
            {
                return ColorTable[mono];
            }
            return System.Drawing.Color.FromArgb(255, mono, mono, mono);
        }
        #endregion

        #region for byte array

        /// <summary>
        /// Recreates the cached bitmap at 96 dpi with the given size and format and records them
        /// for the reuse test. A zero width or height returns at once, leaving the bitmap and the
        /// recorded values as they were. If creation throws, the bitmap is cleared and a collection
        /// is forced; the exception propagates only when needThrow is set.
        /// </summary>
        public void InitImageSource(int nWidth, int nHeight, System.Windows.Media.PixelFormat npixelFormat, bool needThrow = false)
        {
            try
            {
                if (nWidth == 0 || nHeight == 0)
                {
                    return;
                }
                m_nWidth = nWidth;
                m_nHeight = nHeight;
                m_nPixelFormat = npixelFormat;
                this.m_wbBitmap = new WriteableBitmap(
                        nWidth, nHeight,
                        96, 96,
                        npixelFormat,
                        null);
            }
            catch (Exception e)
            {
                this.m_wbBitmap = null;
                GC.Collect();
                if (needThrow)
                {
                    throw e;
                }
            }
        }


        /// <summary>
        /// Returns the cached bitmap, replacing it first when the size or format differ or the
        /// bitmap is null; negative sizes return null. A zero width or height passes the negative
        /// test, but InitImageSource ignores it, so the previous bitmap is returned, which may be
        /// null or of another size.
        /// </summary>
        public WriteableBitmap Init(int nWidth, int nHeight, System.Windows.Media.PixelFormat npixelFormat)
        {
            try
            {
                if (!(nWidth == m_nWidth && nHeight == m_nHeight && (npixelFormat == m_nPixelFormat)) || null == m_wbBitmap)
                {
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
                this.m_wbBitmap = null;
                return null;
            }
        }

        /// <summary>
        /// Writes a complete, tightly packed frame into the cached bitmap at its own size. The
        /// length test uses floating point but requires an exact match: 640 x 480 needs 307200
        /// bytes in Gray8 and 921600 in Rgb24. A null array throws inside the try and yields null.
        /// </summary>
        public ImageSource BuiltImageSource(byte[] rawValues, int nWidth, int nHeight, System.Windows.Media.PixelFormat npixelFormats)
        {
            if (!(nWidth == m_nWidth && nHeight == m_nHeight && (npixelFormats == m_nPixelFormat)) || null == m_wbBitmap)
            {
                if (nWidth < 0 || nHeight < 0)
                {
                    return null;
                }
                InitImageSource(nWidth, nHeight, npixelFormats);
            }
            try
            {
                if (this.m_wbBitmap == null || Math.Abs(rawValues.Length - (nWidth * 1.0 * nHeight * m_wbBitmap.Format.BitsPerPixel / 8)) > 0.1f)
                    return null;
                this.m_wbBitmap.WritePixels(
                new System.Windows.Int32Rect(0, 0, nWidth, nHeight),
                rawValues,
                m_wbBitmap.PixelWidth * m_wbBitmap.Format.BitsPerPixel / 8,
                0);
            }
            catch (Exception)
            {
                return null;
            }
            return this.m_wbBitmap;
        }
        /// <summary>
        /// The expressions nWidth*3*nHeight*bpp/24 and PixelWidth*bpp*3/24 reduce to the same
        /// values used in BuiltImageSource(byte[]), so both methods accept and write the same data.
        /// </summary>
        public ImageSource BuiltImageSourceRgb(byte[] rawValues, int nWidth, int nHeight, System.Windows.Media.PixelFormat npixelFormats)
        {
            if (!(nWidth == m_nWidth && nHeight == m_nHeight && (npixelFormats == m_nPixelFormat)) || null == m_wbBitmap)
            {
                if (nWidth < 0 || nHeight < 0)
                {
                    return null;
                }
                InitImageSource(nWidth, nHeight, npixelFormats);
            }
            try
            {
                if (this.m_wbBitmap == null || Math.Abs(rawValues.Length - (nWidth * 3.0 * nHeight * m_wbBitmap.Format.BitsPerPixel / 24)) > 0.1f)
                    return null;

                this.m_wbBitmap.WritePixels(
                new System.Windows.Int32Rect(0, 0, nWidth, nHeight),
                rawValues,
                (m_wbBitmap.PixelWidth * m_wbBitmap.Format.BitsPerPixel * 3) / 24,
                0);
            }
            catch (Exception)
            {
                return null;
            }
            return this.m_wbBitmap;
        }



        /// <summary>
        /// Picks a path by what the ImageData holds. Colour conversion goes through
        /// BuiltRgbImageSource at native size. A missing buffer with a mapping name is written
        /// straight from the mapping, without filling image.ImageBuffer. Otherwise the in-memory
        /// buffer is written, and null is returned when neither a buffer nor a name is present.
        /// </summary>
        public ImageSource BuiltImageSourceA(ImageData image)
        {
            if (image == null)
                return null;
            if (image.NeedConvertColor)
            {
                return BuiltRgbImageSource(image);
            }
            if (image.ImageBuffer == null)
            {
                if (!string.IsNullOrEmpty(image.MemoryAddress))
                {
                    return BuiltImageSource(image.MemoryAddress, image.Width, image.Height, image.PixelFormat);
                }
            }
            return image.ImageBuffer == null ? null : BuiltImageSource(image.ImageBuffer, image.Width, image.Height, image.PixelFormat);
        }

        /// <summary>
        /// Scaled counterpart: the cached bitmap is sized to width x height in the image's own
        /// format, and the source is copied into it by nearest-neighbour Resize with no colour
        /// conversion. A buffer loaded from the mapping is kept in image.ImageBuffer.
        /// </summary>
        public unsafe ImageSource BuiltImageSourceA(ImageData image, int width, int height)
        {
            if (null == image)
                return null;
            if (image.NeedConvertColor)
            {
                return BuiltRgbImageSource(image, width, height);
            }

            WriteableBitmap bmp = Init(width, height, image.PixelFormat);
            if (null == bmp)
            {
                return null;
            }
            if (image.ImageBuffer == null)
            {
                if (!string.IsNullOrEmpty(image.MemoryAddress))
                {
                    // The instance reader is called with isDirect false so it returns bytes. It
                    // checks the length against the bitmap Init just created in the image's
                    // format, so Gray8 and other 3-byte formats can pass.
                    image.ImageBuffer = GetImageBufferByFileName(image.MemoryAddress, image.Width, image.Height, image.PixelFormat, false);
                    if (image.ImageBuffer == null)
                        return null;
                }
                else
                {
                    return null;
                }
            }
            int channel = image.PixelFormat == PixelFormats.Gray8 ? 1 : 3;
            if (image.ImageBuffer.Length != image.Width * image.Height * channel)
                return null;

            bmp.Lock();


            fixed (byte* p = image.ImageBuffer)
            {
                Resize(p, (byte*)bmp.BackBuffer, image.Width, image.Height, width, height, Interpolation.NearestNeighbor, image.PixelFormat);
            }
            bmp.AddDirtyRect(new System.Windows.Int32Rect(0, 0, width, height));
            bmp.Unlock();

            return bmp;
        }


        /// <summary>
        /// Writes dataLenth bytes from unmanaged memory into the cached bitmap, assuming tightly
        /// packed rows of the bitmap's width. Errors are swallowed and the bitmap is returned
        /// anyway, so a failed write leaves the previous pixels on display.
        /// </summary>
        public ImageSource BuiltImageSource(IntPtr imageData, int dataLenth, int nWidth, int nHeight, System.Windows.Media.PixelFormat npixelFormats)
        {
            if (!(nWidth == m_nWidth && nHeight == m_nHeight && (npixelFormats == m_nPixelFormat)) || null == m_wbBitmap)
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
                    m_wbBitmap.WritePixels(new System.Windows.Int32Rect(0, 0, nWidth, nHeight),
                    imageData, dataLenth, m_wbBitmap.PixelWidth * m_wbBitmap.Format.BitsPerPixel / 8);
                }
            }
            catch
            {
            }

            return m_wbBitmap;
        }



        /// <summary>
        /// Makes the bitmap match, then has the instance reader copy the mapped pixels straight
        /// into it. The reader's result is not checked, so a missing or mismatched mapping still
        /// returns the bitmap with its earlier contents.
        /// </summary>
        public ImageSource BuiltImageSource(string fileName, int nWidth, int nHeight, System.Windows.Media.PixelFormat npixelFormats)
        {
            if (!(nWidth == m_nWidth && nHeight == m_nHeight && (npixelFormats == m_nPixelFormat)) || null == m_wbBitmap)
            {
                if (nWidth < 0 || nHeight < 0)
                {
                    return null;
                }
                InitImageSource(nWidth, nHeight, npixelFormats);
            }

            GetImageBufferByFileName(fileName, nWidth, nHeight, npixelFormats, true);

            return m_wbBitmap;
        }

        /// <summary>
        /// Reads a frame from a named shared-memory mapping in two steps: a 16-byte view for the
        /// header, then a view of offset + length bytes. The header is read as the pixel length at
        /// the start (8 bytes on the Is64 path, 4 otherwise), a byte 8 that must be zero, and an
        /// Int16 pixel offset in bytes 14-15. With isDirect the pixels go into the cached bitmap
        /// and null is returned; otherwise they come back as a byte array.
        /// </summary>
        public byte[] GetImageBufferByFileName(string fileName, int nWidth, int nHeight, System.Windows.Media.PixelFormat npixelFormats, bool isDirect = true)
        {
            int offset = 16;

            IntPtr fileMapping = IntPtr.Zero;
            IntPtr mapViewAddress = IntPtr.Zero;
            try
            {
                if (MemoryHelper.Is64)
                {
                    byte[] headBuffer = new byte[16];
                    long fileLength = headBuffer.Length;
                    fileMapping = MemoryHelper.OpenFileMapping((object)4L, false, fileName);
                    if (fileMapping == IntPtr.Zero)
                    {
                        return null;
                    }
                    mapViewAddress = MemoryHelper.MapViewOfFile(fileMapping, (object)4L, 0, 0, (IntPtr)fileLength);
                    if (mapViewAddress == IntPtr.Zero)
                    {
                        return null;
                    }
                    System.Runtime.InteropServices.Marshal.Copy(mapViewAddress, headBuffer, 0, headBuffer.Length);
                    // The view handle is zeroed after unmapping so the finally block does not
                    // release it a second time.
                    if (mapViewAddress != IntPtr.Zero)
                    {
                        MemoryHelper.UnmapViewOfFile(mapViewAddress);
                        mapViewAddress = IntPtr.Zero;
                    }

                    if (headBuffer[8] != 0)
                    {
                        return null;
                    }
                    long imageLen = BitConverter.ToInt64(headBuffer, 0);

                    if (imageLen < 0)
                        return null;
                    if (npixelFormats == System.Windows.Media.PixelFormats.Gray8)
                    {
                        if (imageLen != (long)nWidth * nHeight)
                            return null;
                    }
                    else
                    {
                        if (imageLen != (long)nWidth * nHeight * 3)
                            return null;
                    }
                    // The stored offset replaces the default 16; an offset of 16 puts the pixels
                    // directly after the header.
                    offset = BitConverter.ToInt16(headBuffer, 14);
                    fileLength = imageLen + offset;
                    mapViewAddress = MemoryHelper.MapViewOfFile(fileMapping, (object)4L, 0, 0, (IntPtr)fileLength);
                    if (mapViewAddress == IntPtr.Zero)
                    {
                        return null;
                    }
                    byte[] imageBuffer = null;
                    if (m_wbBitmap == null)
                        return null;

                    // Even when only returning bytes, the cached bitmap must exist and its bytes
                    // per pixel must match the length, so Init or InitImageSource has to run
                    // first.
                    if (imageLen != (long)nWidth * nHeight * (m_wbBitmap.Format.BitsPerPixel / 8))
                        return null;

                    if (isDirect)
                    {
                        m_wbBitmap.WritePixels(new System.Windows.Int32Rect(0, 0, nWidth, nHeight), mapViewAddress + offset, (int)imageLen, m_wbBitmap.PixelWidth * m_wbBitmap.Format.BitsPerPixel / 8);
                    }
                    else
                    {
                        imageBuffer = ExternalCallHelper.IntPtr2Bytes(mapViewAddress + offset, (int)imageLen);
                    }

                    return imageBuffer;
                }
                else
                {
                    // Same steps with int lengths: the length is read from bytes 0-3, and byte 8
                    // must still be zero.
                    byte[] headBuffer = new byte[16];
                    int fileLength = headBuffer.Length;
                    fileMapping = MemoryHelper.OpenFileMapping((object)4, false, fileName);
                    if (fileMapping == IntPtr.Zero)
                    {
                        return null;
                    }
                    mapViewAddress = MemoryHelper.MapViewOfFile(fileMapping, (object)4, 0, 0, (IntPtr)fileLength);
                    if (mapViewAddress == IntPtr.Zero)
                    {
                        return null;
                    }
                    System.Runtime.InteropServices.Marshal.Copy(mapViewAddress, headBuffer, 0, headBuffer.Length);
                    if (mapViewAddress != IntPtr.Zero)
                    {
                        MemoryHelper.UnmapViewOfFile(mapViewAddress);
                        mapViewAddress = IntPtr.Zero;
                    }
                    if (headBuffer[8] != 0)
                    {
                        return null;
                    }
                    int imageLen = BitConverter.ToInt32(headBuffer, 0);
                    if (imageLen < 0)
                        return null;
                    if (npixelFormats == System.Windows.Media.PixelFormats.Gray8)
                    {
                        if (imageLen != nWidth * nHeight)
                            return null;
                    }
                    else
                    {
                        if (imageLen != nWidth * nHeight * 3)
                            return null;
                    }
                    offset = BitConverter.ToInt16(headBuffer, 14);
                    fileLength = imageLen + offset;
                    mapViewAddress = MemoryHelper.MapViewOfFile(fileMapping, (object)4, 0, 0, (IntPtr)fileLength);
                    if (mapViewAddress == IntPtr.Zero)
                    {
                        return null;
                    }
                    byte[] imageBuffer = null;
                    if (m_wbBitmap == null)
                        return null;

                    if (imageLen != nWidth * nHeight * (m_wbBitmap.Format.BitsPerPixel / 8))
                        return null;

                    if (isDirect)
                    {
                        m_wbBitmap.WritePixels(new System.Windows.Int32Rect(0, 0, nWidth, nHeight), mapViewAddress + offset, imageLen, m_wbBitmap.PixelWidth * m_wbBitmap.Format.BitsPerPixel / 8);
                    }
                    else
                    {
                        imageBuffer = ExternalCallHelper.IntPtr2Bytes(mapViewAddress + offset, imageLen);
                    }

                    return imageBuffer;
                }
            }
            catch
            {
                return null;
            }
            finally
            {
                // The finally block runs on every exit, including the early returns, so the handle
                // and any open view are released whichever way the method leaves.
                if (mapViewAddress != IntPtr.Zero)
                {
                    MemoryHelper.UnmapViewOfFile(mapViewAddress);
                }
                if (fileMapping != IntPtr.Zero)
                {
                    MemoryHelper.CloseHandle(fileMapping);
                }
            }
        }

        /// <summary>
        /// Reader used by the Bgra and Rgb builders. It always reads the 8-byte length and needs no
        /// cached bitmap. It returns width*height bytes for Gray8, or width*height*3 for other
        /// formats, starting at the header's offset.
        /// </summary>
        public static byte[] GetImageBufferByFileName(string fileName, int nWidth, int nHeight, System.Windows.Media.PixelFormat npixelFormats)
        {
            int offset = 16;

            IntPtr fileMapping = IntPtr.Zero;
            IntPtr mapViewAddress = IntPtr.Zero;
            try
            {
                byte[] headBuffer = new byte[16];
                long fileLength = headBuffer.Length;
                fileMapping = MemoryHelper.OpenFileMapping((object)4L, false, fileName);
                if (fileMapping == IntPtr.Zero)
                {
                    return null;
                }
                mapViewAddress = MemoryHelper.MapViewOfFile(fileMapping, (object)4L, 0, 0, (IntPtr)fileLength);
                if (mapViewAddress == IntPtr.Zero)
                {
                    return null;
                }
                System.Runtime.InteropServices.Marshal.Copy(mapViewAddress, headBuffer, 0, headBuffer.Length);
                if (mapViewAddress != IntPtr.Zero)
                {
                    MemoryHelper.UnmapViewOfFile(mapViewAddress);
                    mapViewAddress = IntPtr.Zero;
                }

                if (headBuffer[8] != 0)
                {
                    return null;
                }
                long imageLen = BitConverter.ToInt64(headBuffer, 0);

                if (imageLen < 0)
                    return null;
                if (npixelFormats == System.Windows.Media.PixelFormats.Gray8)
                {
                    if (imageLen != (long)nWidth * nHeight)
                        return null;
                }
                else
                {
                    if (imageLen != (long)nWidth * nHeight * 3)
                        return null;
                }
                offset = BitConverter.ToInt16(headBuffer, 14);
                fileLength = imageLen + offset;
                mapViewAddress = MemoryHelper.MapViewOfFile(fileMapping, (object)4L, 0, 0, (IntPtr)fileLength);
                if (mapViewAddress == IntPtr.Zero)
                {
                    return null;
                }
                if (npixelFormats == System.Windows.Media.PixelFormats.Gray8)
                {
                    // Recomputed from the size; it equals the header length already checked above.
                    imageLen = (long)nWidth * nHeight;
                }
                else
                {
                    imageLen = (long)nWidth * nHeight * 3;
                }

                // The view stays mapped until the finally block runs after this line, so
                // IntPtr2Bytes reads while it is still valid.
                byte[] imageBuffer = ExternalCallHelper.IntPtr2Bytes(mapViewAddress + offset, (int)imageLen);
                return imageBuffer;

            }
            catch
            {
                return null;
            }
            finally
            {
                if (mapViewAddress != IntPtr.Zero)
                {
                    MemoryHelper.UnmapViewOfFile(mapViewAddress);
                }
                if (fileMapping != IntPtr.Zero)
                {
                    MemoryHelper.CloseHandle(fileMapping);
                }
            }
        }

        /// <summary>
        /// Writes image.ImageBuffer at native size, recreating the bitmap when needed and passing
        /// needThrow on so creation failures can surface. The length check runs before the try, so
        /// ImageBuffer must already be filled; this overload never reads from MemoryAddress.
        /// </summary>
        public ImageSource BuiltImageSource(ImageData image, bool needThrow = false)
        {
            int channel = image.PixelFormat == PixelFormats.Gray8 ? 1 : 3;
            if (image.ImageBuffer.Length != image.Width * image.Height * channel)
                return null;
            try
            {
                if (!(image.Width == m_nWidth && image.Height == m_nHeight && (image.PixelFormat == m_nPixelFormat)) || null == m_wbBitmap)
                {
                    if (image.Width < 0 || image.Height < 0)
                    {
                        return null;
                    }
                    InitImageSource(image.Width, image.Height, image.PixelFormat, needThrow);
                }

                if (m_wbBitmap != null)
                {
                    m_wbBitmap.WritePixels(
                                       new System.Windows.Int32Rect(0, 0, image.Width, image.Height),
                                       image.ImageBuffer,
                                       m_wbBitmap.PixelWidth * m_wbBitmap.Format.BitsPerPixel / 8,
                                       0);
                }
            }
            catch (Exception e)
            {
                if (needThrow)
                {
                    throw e;
                }
                return null;
            }

            return m_wbBitmap;
        }

        /// <summary>
        /// Bundles the pointers, strides and scale factors that the per-row lambda in Resize reads.
        /// It is filled once before the parallel loop and only read inside it.
        /// </summary>
        private sealed class BufferInfo
        {
            public unsafe byte* pixels;
            public float ys;
            public int strideSource;
            public unsafe byte* bufferptr;
            public int stride;
            public int channel;
            public float xs;
        }
    }
    #endregion
}
