using System.Windows.Controls;

namespace Apps.XmlUI.ParamTab
{
    /// <summary>
    /// The tree of outputs or parameters to choose from: Holder nodes (procedures, modules) over
    /// their entries (IOutputTree), each with a tick bound to its OutputEnabled.
    /// </summary>
    public partial class OutputConfigTreeView : TreeView
    {
        public OutputConfigTreeView()
        {
            InitializeComponent();
        }
    }
}
