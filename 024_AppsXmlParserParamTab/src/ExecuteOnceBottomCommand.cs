/*
 * Declares another ExecuteBottomCommand subtype with no members of its own, so its behavior is
 * entirely inherited.
 */
namespace Apps.XmlParser.ParamTab
{
    public class ExecuteOnceBottomCommand : ExecuteBottomCommand
    {
    }
}
