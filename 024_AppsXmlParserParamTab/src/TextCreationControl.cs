/*
 * NameValueItem subtype with no members; all its behavior is inherited.
 */
using Dorderix.Xml;
using System.Runtime.CompilerServices;

namespace Apps.XmlParser.ParamTab
{
    public class TextCreationControl : NameValueItem
    {
    }
}
