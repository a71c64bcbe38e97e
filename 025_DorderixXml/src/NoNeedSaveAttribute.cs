using System;

namespace Dorderix.Xml
{
    /// <summary>
    /// Marks a member that is not part of the node's saved values. BaseNode still reads a marked
    /// field from XML; only XmlIgnore leaves a field out of the mapping.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class NoNeedSaveAttribute : Attribute
    {
    }
}
