using System;

namespace Dorderix.Xml
{
    /// <summary>
    /// Marks a field that BaseNode reads from an XML attribute of the node's element
    /// (&lt;Tab Name="Basic"&gt;) instead of from a child element (&lt;Name&gt;Basic&lt;/Name&gt;).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class XmlMarkAttribute : Attribute
    {
        public XmlMarkAttribute(bool isAttribute)
        {
            IsAttribute = isAttribute;
        }

        public bool IsAttribute { get; private set; }
    }

    /// <summary>A member BaseNode leaves out when it maps XML.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class XmlIgnoreAttribute : Attribute
    {
    }
}
