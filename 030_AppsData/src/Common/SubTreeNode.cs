namespace Apps.Data.Common
{
    /// <summary>
    /// A node of a picker tree: its shown name and the node above it (null at the top), from which
    /// a pick builds its dotted path.
    /// </summary>
    public class SubTreeNode
    {
        public string DisplayNameA { get; set; }

        public object ParentNode { get; set; }
    }
}
