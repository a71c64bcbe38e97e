// Stand-in for the vision platform's VMControls.Interface.IUpdateBridgeBase: an object an item edits through a bridge.
namespace VMControls.Interface
{
    public interface IUpdateBridgeBase
    {
    }
}
