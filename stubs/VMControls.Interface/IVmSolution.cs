// Stand-in for the vision platform's VMControls.Interface.IVmSolution: the loaded solution as the
// operator-screen designer (016) uses it.
using System;
using System.Collections.Generic;

namespace VMControls.Interface
{
    public interface IVmSolution
    {
        /// <summary>The solution's file; empty when none is loaded.</summary>
        string SolutionPath { get; }

        bool IsSolutionModified { get; }

        /// <summary>Raised with a module's rename or delete (a VM.Core.ModuleActionEventArgs).</summary>
        event EventHandler ModuleActionEvnetChangedCallBack;

        /// <summary>Saves the solution under another file, with a password, waiting until done.</summary>
        void ExportAs(string path, string password, bool isSync);

        IEnumerable<IVmModule> GetAllModule();

        /// <summary>The folders of the tools the solution's modules come from.</summary>
        List<string> GetAllModulePathList();

        /// <summary>Whether the solution can run; else why not.</summary>
        bool CheckBeforeRun(ref string reason);
    }
}
