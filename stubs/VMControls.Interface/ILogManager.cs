// Stand-in for the vision platform's VMControls.Interface.ILogManager: the host's operation log,
// which the host hands to the parameter items (012's LogUIBridge implements it).
namespace VMControls.Interface
{
    public interface ILogManager
    {
        int LogCreate(string logtype, string logevent, bool ifLang = true);
    }
}
