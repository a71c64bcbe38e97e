/*
 * Sets which kind of value a search covers: any, integer, floating-point or string.
 */
namespace Apps.XmlUI.ParamTab
{
    enum searchType
    {
        AllType,
        IntType,
        FloatType,
        StringType
    }
}
