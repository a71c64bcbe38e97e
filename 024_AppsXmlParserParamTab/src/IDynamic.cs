/*
 * Contract for AddIO and RemoveIO; AddIO defaults to a null name, a null type and index -1.
 */
namespace Apps.XmlParser.ParamTab
{
    public interface IDynamic
    {
        void RemoveIO(object obj);
        object AddIO(string name = null, string type = null, int index = -1);
    }
}
