// Stand-in for the vision platform's VMControls.Interface.IDecorateFormDataChanged: the data of a settings form, and whether it was edited.
namespace VMControls.Interface
{
    public interface IDecorateFormDataChanged
    {
        bool IsModified { get; }
    }
}
