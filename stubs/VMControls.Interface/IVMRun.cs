// Stand-in for the vision platform's VMControls.Interface.IVMRun: what runs once or continuously (the solution, a procedure).
namespace VMControls.Interface
{
    public interface IVMRun
    {
        bool IsRunning { get; }

        bool ContinuousRunEnable { get; set; }

        void Run();
    }
}
