/*
 * Exposes children as an untyped object list; only the property reference is get-only.
 */
using System.Collections.Generic;

namespace Apps.XmlParser.ParamTab
{
    public interface ISubInfoCollection
    {
        IList<object> SubChildren { get; }
    }
}
