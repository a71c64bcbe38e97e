namespace GateWayFramework
{
    /// <summary>
    /// 子树节点: one entry of a drop-down list, its shown text and the object it stands for (none
    /// for the "no link" entry of RelationSelector).
    /// </summary>
    public class SubTreeNode
    {
        public string DisplayNameA { get; set; }

        public object HolderTarget { get; set; }
    }
}
