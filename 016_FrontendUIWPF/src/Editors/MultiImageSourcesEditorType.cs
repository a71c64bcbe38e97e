/*
 * A plain holder that pairs a name with an expandable collection of multi-image items.
 */
using FrontendUI.WPF.Controls;
using FrontendUI.WPF.Utility;

namespace FrontendUI.WPF.Editors
{
    public class MultiImageSourcesEditorType
    {
        public string Name { get; set; }

        public ExpandableCollection<DataMultiImageItem> MultiImageSources { get; set; }
    }
}
