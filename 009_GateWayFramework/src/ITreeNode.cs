/*
 * Defines a tree node contract: settable selection and expansion state, a settable parent link,
 * and a read-only identifier.
 */
namespace GateWayFramework
{
    /// <summary>
    /// 树节点自定义结构
    /// </summary>
    public interface ITreeNode
    {
        bool IsSelected
        {
            get;
            set;
        }

        bool IsExpanded
        {
            get;
            set;
        }

        ITreeNode Parent
        {
            get;
            set;
        }

        string NodeID
        {
            get;
        }
    }
}
