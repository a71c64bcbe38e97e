// Stand-in for the vision platform's VMControls.Interface.INeedGroupRunParamSubstitute: a parameter shown by another object in the group-run settings.
namespace VMControls.Interface
{
    public interface INeedGroupRunParamSubstitute
    {
        object GetGroupRunParamSubstitute(object tag);
    }
}
