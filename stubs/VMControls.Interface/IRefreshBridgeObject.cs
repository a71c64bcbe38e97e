// Stand-in for the vision platform's VMControls.Interface.IRefreshBridgeObject: an item that edits an object through a bridge.
namespace VMControls.Interface
{
    public interface IRefreshBridgeObject
    {
    }
}
