/*
 * Comparison symbol choices: greater than, less than, or no symbol.
 */
namespace Apps.XmlUI.ParamTabControl
{
    public enum SymbolType
    {
        Greater,
        Less,
        None
    };
}
