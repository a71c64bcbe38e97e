// Stand-in for the vision platform's tool box entry interface (VMControls.Interface.IToolBoxData):
// the object a palette entry carries.
namespace VMControls.Interface
{
    public interface IToolBoxData
    {
        object Tag { get; set; }
    }
}
