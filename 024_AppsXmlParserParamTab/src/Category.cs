namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// The category of a Tab: Tab reads its XML under this namespace, so a &lt;Category&gt; there
    /// is this class.
    /// </summary>
    public class Category : Apps.XmlParser.Category
    {
    }
}
