// Stand-in for the vision platform's VMControls.Interface.IDecorate: what the group-run settings show for a parameter.
namespace VMControls.Interface
{
    public interface IDecorate
    {
        /// <summary>The object it decorates (a module, for the run-parameter picker).</summary>
        object DecorateSource { get; set; }
    }
}
