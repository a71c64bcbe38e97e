/*
 * Value converters and a template selector for the XML-described parameter UI. One converter loads
 * an image file from the application folder into a WPF bitmap. Three converters turn ratios bound
 * from the view model into pixel sizes, using the bound image width or height. The selector picks
 * a template from an item's Type property. Each multi-value converter caches the inputs of its
 * last Convert call, and its ConvertBack reads those cached values, so an instance must have
 * converted before it can convert back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Media;
using VM.PlatformSDKCS;


namespace Apps.XmlUI
{
    public class BitmapImageConverter : IValueConverter
    {
        /// <summary>
        /// Releases the GDI bitmap handle that Bitmap.GetHbitmap allocates, once
        /// CreateBitmapSourceFromHBitmap has read it.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be a string path; it is appended directly to the application
            // base directory, and a non-string value fails this cast before GetSource's error
            // handling.
            return GetSource(AppDomain.CurrentDomain.BaseDirectory + (string)value);
        }

        /// <summary>
        /// One-way only: nothing is written back to the source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        ImageSource GetSource(string fileName)
        {
            try
            {
                System.Drawing.Bitmap map = new System.Drawing.Bitmap(fileName);
                IntPtr bitmapHandle = map.GetHbitmap();
                WriteableBitmap image;
                // Builds a WPF BitmapSource from the GDI handle over the whole image (empty rect)
                // at its own size.
                var interopBitmap = Imaging.CreateBitmapSourceFromHBitmap(bitmapHandle, IntPtr.Zero, Int32Rect.Empty,
                                                                         BitmapSizeOptions.FromEmptyOptions());
                DeleteObject(bitmapHandle);
                interopBitmap.Freeze();   //这里必须要冻结，要不报错  必须冻结
                // Copies the frozen source into a WriteableBitmap, which is what the binding
                // receives.
                image = new WriteableBitmap(interopBitmap);
                        map.Dispose();    //防止出现进程“VM.exe”中发生类型为“System.AccessViolationException”的未经处理的异常
                return image;
            }catch(Exception err)
            {
                // Any load failure, such as a missing or unreadable file, shows the exception text
                // and yields null, so the bound image stays empty.
                MessageBox.Show(err.ToString());
                return null;
            }
        }
    }

    /// <summary>
    /// Converts a radius rate and an image width into a displayed pixel diameter: rate 0.25 with
    /// width 400 gives 0.25 × 400 × 2 = 200.
    /// </summary>
    public class RadiusConverter : IMultiValueConverter
    {
        private double imageWidth = 0;
        private double radiusRate = 0;

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns 0 while either binding has no value yet; a zero width gives NaN instead of a
            // size.
            if (values[0] == DependencyProperty.UnsetValue
                || values[1] == DependencyProperty.UnsetValue)
                return 0;
            radiusRate = System.Convert.ToDouble(values[0]);
            imageWidth = System.Convert.ToDouble(values[1]);
            if (imageWidth == 0) return double.NaN;
            // Convert.ToInt32 rounds to the nearest integer, ties to even, so the displayed
            // diameter is whole.
            int result = System.Convert.ToInt32(radiusRate * imageWidth * 2);
            return (double)result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            double result = System.Convert.ToDouble(value);
            // If the edited value still truncates to the displayed diameter, the cached rate goes
            // back unchanged, so an unedited round trip keeps the precision lost to rounding;
            // otherwise 200 with width 400 gives 200 / 800 = 0.25.
            int dispResult = (int)(radiusRate * imageWidth * 2);
            if (dispResult == (int)result)
            {
                return new object[1] { radiusRate };
            }
            return new object[1] { result / (imageWidth * 2) };
        }
    }

    /// <summary>
    /// Converts a radius and a minimum radius, both rates of the image width, into the pixel gap
    /// between them: 0.5 and 0.2 with width 100 give (0.5 − 0.2) × 100 = 30.
    /// </summary>
    public class CircleSpaceConverter : IMultiValueConverter
    {
        private double radius = 0;
        private double minRadius = 0;
        private double imageWidth = 0;

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values[0] == DependencyProperty.UnsetValue
                || values[1] == DependencyProperty.UnsetValue
                || values[2] == DependencyProperty.UnsetValue)
                return 0;
            radius = System.Convert.ToDouble(values[0]);
            minRadius = System.Convert.ToDouble(values[1]);
            imageWidth = System.Convert.ToDouble(values[2]);
            if (imageWidth == 0) return double.NaN;
            int result = System.Convert.ToInt32(radius * imageWidth - minRadius * imageWidth);
            return (double)result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            double result = System.Convert.ToDouble(value);
            int dispResult = (int)(radius * imageWidth - minRadius * imageWidth);
            if (dispResult == (int)result)
            {
                return new object[2] { radius, minRadius };
            }
            // Only the radius is recomputed from the edited gap and minRadius is returned as
            // cached, so 40 with width 100 and minRadius 0.2 gives 0.4 + 0.2 = 0.6.
            return new object[2] { result / imageWidth + minRadius, minRadius };
        }
    }

    /// <summary>
    /// Scales a height rate by the image height and truncates: 0.5 with height 481 gives 240.
    /// </summary>
    public class RectHeightConverter : IMultiValueConverter
    {
        private double imageHeight = 0;
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values[0] == DependencyProperty.UnsetValue
                || values[1] == DependencyProperty.UnsetValue)
                return 0;
            double tmpHeight = System.Convert.ToDouble(values[0]);
            imageHeight = System.Convert.ToDouble(values[1]);
            if (imageHeight == 0) return double.NaN;
            int result = (int)(tmpHeight * imageHeight);
            return (double)result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            double result = System.Convert.ToDouble(value);
            // Divides by the height cached in Convert; before any Convert it is 0, and the
            // division gives infinity or NaN.
            return new object[1] { result / imageHeight };
        }
    }

    public class MyDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;
            object obj = item;
            DataTemplate template = null;
            if (obj != null && element != null)
            {
                // Reads the item's public Type property by reflection, so items of any class work
                // as long as they expose it; "PointF" gets the PointFParam template and anything
                // else gets ParamObject, each looked up from the container's resources.
                if (obj.GetType().GetProperty("Type").GetValue(obj).ToString() == "PointF")
                    template = element.FindResource("PointFParam") as DataTemplate;
                else
                    template = element.FindResource("ParamObject") as DataTemplate;
            }

            // Null when the item is null or the container is not a FrameworkElement.
            return template;
        }
    }
}
