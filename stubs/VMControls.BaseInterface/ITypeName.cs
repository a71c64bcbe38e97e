// Stand-in for the vision platform's VMControls.BaseInterface.ITypeName: a value source that names its value type ("int", "float", ...).
namespace VMControls.BaseInterface
{
    public interface ITypeName
    {
        string TypeName { get; }
    }
}
