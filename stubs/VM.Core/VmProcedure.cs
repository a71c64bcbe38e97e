// Stand-in for the vision platform's VM.Core.VmProcedure: a procedure (a module set that runs as
// one) and its readiness. With no platform a procedure never runs, so it sends no work status.
using System;
using VMControls.Interface;

namespace VM.Core
{
    public class VmProcedure : VmModuleSet, IVmProcedure
    {
        public event EventHandler AsyncWorkStatusCallBack;

        /// <summary>Null while no module is added, false while one lacks parameters.</summary>
        public bool? IsReady { get; set; }
        public uint UnReadyModuleID { get; set; }
        public string UnReadyModuleName { get; set; }
    }
}
