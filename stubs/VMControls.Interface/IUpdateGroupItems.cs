// Stand-in for the vision platform's VMControls.Interface.IUpdateGroupItems: an item whose list of module IOs is built again on demand.
namespace VMControls.Interface
{
    public interface IUpdateGroupItems
    {
        string CurrentParamName { get; }

        void SetItemsNull();
    }
}
