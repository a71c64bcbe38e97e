// Stand-in for the vision platform's VMControls.BaseInterface.ILogManager: the host's operation log.
namespace VMControls.BaseInterface
{
    public interface ILogManager
    {
        void LogCreate(string type, string text, bool isImportant = false);
    }
}
