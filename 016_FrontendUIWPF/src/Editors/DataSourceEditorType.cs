/*
 * A plain data holder for one node of a data-source tree, linked to its parent through ParentId
 * and carrying a binding path and display text.
 */
namespace FrontendUI.WPF.Editors
{
    public class DataSourceEditorType
    {
        public string BindingPathString { get; set; }
        public string TypeName { get; set; }
        public string Id { get; set; }
        public string ParentId { get; set; }
        public string ShowName { get; set; }
        public bool IsCanSelected { get; set; }//是否可选择节点，控制器不可选

        public object Tag { get; set; }
    }
}
