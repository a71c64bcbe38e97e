// Stand-in for the vision platform's VMControls.BaseInterface.IResetConfig: a parameter node that resets its module's configuration when its window closes.
namespace VMControls.BaseInterface
{
    public interface IResetConfig
    {
        void ResetModule();
    }
}
