/*
 * A plain data holder for one shape node, linked to its parent through ParentId and carrying a
 * binding path and display name.
 */
namespace FrontendUI.WPF.Editors
{
    public class ShapeEditorType
    {
        public string BindingPathString { get; set; }
        public string TypeName { get; set; }
        public string Id { get; set; }
        public string ParentId { get; set; }
        public string ShowName { get; set; }
    }

}
