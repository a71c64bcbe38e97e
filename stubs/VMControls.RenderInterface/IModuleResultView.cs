// Stand-in for the vision platform's VMControls.RenderInterface.IModuleResultView: the host's view of a module's results.
namespace VMControls.RenderInterface
{
    public interface IModuleResultView
    {
        void SetRoiVisible();
    }
}
