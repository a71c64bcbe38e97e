// Stand-in for the vision platform's VMControls.Interface.IDynamicItemOfGroup: an item made for a group of dynamic parameters.
namespace VMControls.Interface
{
    public interface IDynamicItemOfGroup
    {
    }
}
