/*
 * A plain holder that pairs a name and a binding path with the raw bytes of a sub-window.
 */
using FrontendUI.WPF.Controls;

namespace FrontendUI.WPF.Editors
{
    public class SubWindowEditorType
    {
        public string Name { get; set; }
        public byte[] SubWindowBuffer { get; set; }
        public string SubWindowBindingPath { get; set; }
    }

}
