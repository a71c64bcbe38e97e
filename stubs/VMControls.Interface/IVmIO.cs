// Stand-in for the vision platform's VMControls.Interface.IVmIO: an input or output of a module.
namespace VMControls.Interface
{
    public interface IVmIO
    {
        string Name { get; }

        string FullName { get; }

        string TypeName { get; }

        object Tag { get; set; }

        object Parent { get; }

        IVmModule Owner { get; }

        void UnBindingGlobalVariable();
    }
}
