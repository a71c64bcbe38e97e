/*
 * Sub-info collection that can also look up a child NameValueItem by name.
 */
namespace Apps.XmlParser.ParamTab
{
    public interface ISubChild : ISubInfoCollection
    {
        NameValueItem GetChildByName(string name);
    }
}
