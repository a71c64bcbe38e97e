// Stand-in for the vision platform's VMControls.Interface.IDecorate: what the group-run settings show for a parameter.
namespace VMControls.Interface
{
    public interface IDecorate
    {
    }
}
