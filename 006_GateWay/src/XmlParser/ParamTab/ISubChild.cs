/*
 * Contract for items that expose child objects and look one up by name.
 */
using System.Collections.Generic;

namespace GateWay.XmlParser.ParamTab
{
    public interface ISubChild
    {
        NameValueItem GetChildByName(string name);

        IList<object> SubChildren { get; }
    }
}
