// Stand-in for the vision platform's VM.Core.ModuleActionEventArgs: a module renamed or deleted in
// the solution (IVmSolution.ModuleActionEvnetChangedCallBack). No platform raises it here.
using System;

namespace VM.Core
{
    public class ModuleActionEventArgs : EventArgs
    {
        public string ActionName { get; set; }

        public string ModuleName { get; set; }

        public string NewModuleName { get; set; }
    }
}
