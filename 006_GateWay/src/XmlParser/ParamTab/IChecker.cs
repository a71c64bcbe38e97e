/*
 * Contract for checking a string value against parameters for a named target.
 */
namespace GateWay.XmlParser.ParamTab
{
    public interface IChecker
    {
        void Check(object[] Params, string Value, string TargetName);
    }
}
