/*
 * Contract for an operation run through a Setter, with re-run, original-value capture and working
 * state.
 */
namespace GateWay.XmlParser.ParamTab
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
