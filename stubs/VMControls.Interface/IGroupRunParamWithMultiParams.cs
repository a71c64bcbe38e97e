// Stand-in for the vision platform's VMControls.Interface.IGroupRunParamWithMultiParams: a group-run parameter whose values travel as one object.
namespace VMControls.Interface
{
    public interface IGroupRunParamWithMultiParams
    {
        void Clear();

        object GetAllData();

        void SetAllData(object data);
    }
}
