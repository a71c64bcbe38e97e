/*
 * BaseNode.Init fills Property and Value from child elements of those names; PropertyA and ValueA
 * read and write the same fields and raise no change notification.
 */
namespace Apps.XmlParser.ParamTab
{
    public class Condition : Dorderix.Xml.BaseNode
    {
        public string Property;
        public string PropertyA
        {
            get
            {
                return Property;
            }

            set
            {
                Property = value;
            }
        }
        public string Value;
        public string ValueA
        {
            get
            {
                return Value;
            }

            set
            {
                Value = value;
            }
        }
    }
}
