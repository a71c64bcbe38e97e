// Stand-in for the vision platform's VMControls.Interface.IReset: an object that goes back to its defaults.
namespace VMControls.Interface
{
    public interface IReset
    {
    }
}
