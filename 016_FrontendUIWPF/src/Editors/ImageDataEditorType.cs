/*
 * A plain holder that pairs a name and a binding path with raw image bytes.
 */
using FrontendUI.WPF.Controls;

namespace FrontendUI.WPF.Editors
{
    public class ImageDataEditorType
    {
        public string Name { get; set; }
        public byte[] ImageBuffer { get; set; }
        public string ImageDataBindingPath { get; set; }
    }

}
