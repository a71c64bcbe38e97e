/*
 * Two tab layouts; List is 0 and so the default value.
 */
namespace GateWay.XmlParser.ParamTab
{
    public enum TabTypeEnum
    {
        List, Panal
    }
}
