// Stand-in for the vision platform's VMBaseControls.ImageViewBox, its image view with the module's
// shapes drawn over it. The platform's renderer is not rebuilt: with no platform there is no image,
// so the box is an empty control.
using System.Windows.Controls;

namespace VMBaseControls
{
    public class ImageViewBox : Control
    {
        /// <summary>Fits the image into the box again (the zoom reset); with no image nothing changes.</summary>
        public void Init()
        {
        }
    }
}
