// Stand-in for the vision platform's VMControls.Interface.ICanTriggerExecute: whether changing a parameter may run the module.
namespace VMControls.Interface
{
    public interface ICanTriggerExecute
    {
        bool CanTriggerExecute { get; set; }
    }
}
