// Stand-in for the vision platform's VMControls.Interface.IGroupRunParam: a parameter item the module's group-run settings can show.
namespace VMControls.Interface
{
    public interface IGroupRunParam
    {
        IDecorate SupportDisplayForGroupData();

        string DisplayForGroupType { get; }
    }
}
