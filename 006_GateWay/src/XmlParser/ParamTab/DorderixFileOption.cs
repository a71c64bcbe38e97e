/*
 * A BaseNode carrying nothing but a filter name.
 */
using Dorderix.Xml;

namespace GateWay.XmlParser.ParamTab
{
    public class DorderixFileOption : BaseNode
    {
        public string FilterName;
       
    }

    
}
