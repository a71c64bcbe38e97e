// Stand-in for the vision platform's VMControls.Interface.ISubParam: a module parameter subscribed to another value.
namespace VMControls.Interface
{
    public interface ISubParam
    {
        string Type { get; set; }

        string CurValue { get; set; }

        string ParamName { get; set; }
    }
}
