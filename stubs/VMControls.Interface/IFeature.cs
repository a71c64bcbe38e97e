// Stand-in for the vision platform's VMControls.Interface.IFeature: a value of a display object.
namespace VMControls.Interface
{
    public interface IFeature
    {
    }
}
