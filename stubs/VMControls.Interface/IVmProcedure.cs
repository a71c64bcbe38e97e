// Stand-in for the vision platform's VMControls.Interface.IVmProcedure: a procedure, whose work status callback tells when a batch of results is complete.
using System;

namespace VMControls.Interface
{
    public interface IVmProcedure
    {
        /// <summary>Raised with a ValueEventArgs whose Value is the procedure's work status.</summary>
        event EventHandler AsyncWorkStatusCallBack;
    }
}
