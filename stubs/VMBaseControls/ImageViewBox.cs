// Plain stand-in for the vision platform's VMBaseControls.ImageViewBox, the image view that the
// designer's image controls place: the image (SourceImage) with the overlay layers above it, zoomed
// by Enlarge and Shrink and reset by Init. The platform's renderer is not rebuilt: nothing here
// shows a module's image (the controls' ImageDataSource) or draws result shapes, so OnSetImageEnd
// is never raised, and there is no pixel read-out or mouse panning.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VMBaseControls
{
    public class ImageViewBox : Grid
    {
        private readonly Grid layers = new Grid();
        private readonly ScaleTransform scale = new ScaleTransform(1, 1);

        public ImageViewBox()
        {
            ClipToBounds = true;
            SourceImage = new Image { Stretch = Stretch.Uniform };
            layers.Children.Add(SourceImage);
            layers.RenderTransformOrigin = new Point(0.5, 0.5);
            layers.RenderTransform = scale;
            Children.Add(layers);
        }

        /// <summary>Raised with a message once the platform's view has shown an image.</summary>
        public event Action<object, string> OnSetImageEnd;

        /// <summary>The shown image; the overlay layers lie above it at its size.</summary>
        public Image SourceImage { get; private set; }

        /// <summary>The platform shows the pixel value under the mouse; the stand-in shows none.</summary>
        public bool IsDisplayPixelAuto { get; set; }

        public double GetImageViewWidth()
        {
            return SourceImage.Source is BitmapSource bitmap ? bitmap.PixelWidth : 0;
        }

        public double GetImageViewHeight()
        {
            return SourceImage.Source is BitmapSource bitmap ? bitmap.PixelHeight : 0;
        }

        public void AddImageLayer(Image layer)
        {
            layer.Stretch = Stretch.Uniform;
            layers.Children.Add(layer);
        }

        public void RemoveImageLayer(Image layer)
        {
            layers.Children.Remove(layer);
        }

        public bool CheckImageLayer(Image layer)
        {
            return layers.Children.Contains(layer);
        }

        /// <summary>The platform draws result shapes over the image; the stand-in draws none, so there are none to clear.</summary>
        public void ClearExternShapes()
        {
        }

        public void Enlarge()
        {
            scale.ScaleX = scale.ScaleY = scale.ScaleX * 1.25;
        }

        public void Shrink()
        {
            scale.ScaleX = scale.ScaleY = scale.ScaleX / 1.25;
        }

        /// <summary>Fits the image to the view again.</summary>
        public void Init()
        {
            scale.ScaleX = scale.ScaleY = 1;
        }
    }
}
