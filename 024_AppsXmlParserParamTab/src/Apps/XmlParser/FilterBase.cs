namespace Apps.XmlParser
{
    /// <summary>
    /// An input or output description of a module: a single Filter or a Combination of them.
    /// </summary>
    public class FilterBase : BaseParamNode
    {
    }
}
