// Stand-in for the vision platform's VMControls.Interface.IRunService: a parameter that can run its module.
namespace VMControls.Interface
{
    public interface IRunService
    {
    }
}
