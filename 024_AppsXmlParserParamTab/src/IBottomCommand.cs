/*
 * Contract for a command run with an optional argument, null by default, that returns an object.
 */
namespace Apps.XmlParser.ParamTab
{
    public interface IBottomCommand
    {
        object ExecuteFunction(object obj = null);
    }
}
