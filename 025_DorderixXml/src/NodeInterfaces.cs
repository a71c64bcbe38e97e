namespace Dorderix.Xml
{
    /// <summary>A node known by a name, used when paths and lookups are built.</summary>
    public interface IName
    {
        string Name { get; set; }
    }

    /// <summary>Marks the root node of a loaded XML tree.</summary>
    public interface IRoot
    {
    }

    /// <summary>How a node's path is written by ISaveNode.</summary>
    public enum NodePathType
    {
        VmNode,
    }

    /// <summary>A node that can give the dotted path under which its value is saved.</summary>
    public interface ISaveNode
    {
        string GetSaveString(NodePathType mode);
    }

    /// <summary>An object that can be hung under a node of the tree.</summary>
    public interface IParentNode
    {
        void SetParentNode(object parent);
    }
}
