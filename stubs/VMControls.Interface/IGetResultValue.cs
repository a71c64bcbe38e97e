// Stand-in for the vision platform's VMControls.Interface.IGetResultValue: an object that gives a result value of a run.
namespace VMControls.Interface
{
    public interface IGetResultValue
    {
    }
}
