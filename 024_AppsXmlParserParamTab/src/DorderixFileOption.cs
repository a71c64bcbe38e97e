/*
 * A BaseNode that carries just one public FilterName string field.
 */
using Dorderix.Xml;

namespace Apps.XmlParser.ParamTab
{
    public class DorderixFileOption : BaseNode
    {
        public string FilterName;
    }
}
