// Stand-in for the vision platform's VMControls.Interface.IParamsOperator: a module that reads its parameters from the vision server on request.
namespace VMControls.Interface
{
    public interface IParamsOperator
    {
        void GetParamsForConfig();
    }
}
