/*
 * Operation contract: run with object and string arguments through a Setter, rerun later, and
 * report Working.
 */
using Apps.XmlParser.ParamTab;

namespace Apps.XmlParser.ParamTab
{
    public interface IOperation
    {
        Setter Executor { get; set; }
        void Operate(object[] Params, string[] ExtraParams);
        void ReOperate();
        bool Working { get; }
        void GetOriginalValue();
    }
}
