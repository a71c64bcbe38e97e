/*
 * Contract that checks a string value against parameters for the target named by TargetName.
 */
namespace Apps.XmlParser.ParamTab
{
    public interface IChecker
    {
        void Check(object[] Params, string Value, string TargetName);
    }
}
