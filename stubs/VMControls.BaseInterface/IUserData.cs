// Stand-in for the vision platform's VMControls.BaseInterface.IUserData: binary data kept with a module by name.
namespace VMControls.BaseInterface
{
    public interface IUserData
    {
        byte[] this[string key] { get; set; }
    }
}
