// Stand-in for the vision platform's VMControls.Interface.IVmExternPath: a node the platform hangs under a module's path (its name given by VmExternPathAttribute).
namespace VMControls.Interface
{
    public interface IVmExternPath
    {
        object GetExternNode(string sub);

        void InitNode(object datas);

        void PasteNode(object datas);
    }
}
