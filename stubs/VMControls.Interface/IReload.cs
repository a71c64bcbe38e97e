// Stand-in for the vision platform's VMControls.Interface.IReload: an object the platform asks to read itself again.
namespace VMControls.Interface
{
    public interface IReload
    {
        void Reload();
    }
}
