// Stand-in for the vision platform's VMControls.BaseInterface.IUserBytesData: binary values stored by name (a module's parameters).
namespace VMControls.BaseInterface
{
    public interface IUserBytesData
    {
        byte[] this[string key] { get; set; }
    }
}
