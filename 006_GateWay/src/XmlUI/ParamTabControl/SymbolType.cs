/*
 * Comparison symbol choice; Greater is 0, so it is the default value.
 */
namespace GateWay.XmlUI.ParamTabControl
{
    public enum SymbolType
    {
        Greater,
        Less,
        None
    }
}
