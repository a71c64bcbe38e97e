// Stand-in for the vision platform's VMControls.BaseInterface.IUserStringData: text values stored by name (a module's parameters).
namespace VMControls.BaseInterface
{
    public interface IUserStringData
    {
        string this[string key] { get; set; }
    }
}
