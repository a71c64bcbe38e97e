// Stand-in for the vision platform's VM.Core.VmSolution: the loaded solution, the top module set.
// With no platform no solution is loaded: it has no modules, finds nothing by path and never runs;
// loading and saving are refused, so the load and save events are never raised.
using System;
using System.Collections.Generic;
using System.Linq;
using Apps.UIHelper.Extern;
using VM.PlatformSDKCS;
using VMControls.Interface;

namespace VM.Core
{
    public class VmSolution : VmModuleSet, IVmSolution, IVMRun
    {
        public static VmSolution Instance { get; } = new VmSolution();

        /// <summary>Raised when another solution object takes the place of Instance.</summary>
        public static event EventHandler InstanceChanged;
        public static event ObjectEventHandler OnSolutionLoadBeginCallBack;
        public static event ObjectEventHandler OnSolutionLoadProgressCallBack;
        public static event EndEventHandler OnSolutionLoadEndCallBack;
        public static event ObjectEventHandler OnSolutionSaveBeginCallBack;
        public static event ObjectEventHandler OnSolutionSaveProgressCallBack;
        public static event EndEventHandler OnSolutionSaveEndCallBack;

        /// <summary>The folder of each tool by its module name, filled as tools are found.</summary>
        public static Dictionary<string, string> ModulePathList { get; } = new Dictionary<string, string>();

        /// <summary>Loads a solution file; refused, as there is no platform.</summary>
        public static void Load(string path, string password, bool isSync)
        {
            throw new VmException(ModuleManager.NotConnected);
        }

        /// <summary>Saves the loaded solution; refused, as there is no platform.</summary>
        public static void Save()
        {
            throw new VmException(ModuleManager.NotConnected);
        }

        public string SolutionPath { get; set; } = string.Empty;

        public bool IsSolutionModified { get; set; }

        /// <summary>Whether the solution runs continuously.</summary>
        public bool ContinuousRunEnable { get; set; }

        /// <summary>The platform's main window handle; none here.</summary>
        public IntPtr BaseHandle { get; set; }

        public event EventHandler ModuleActionEvnetChangedCallBack;

        public void ExportAs(string path, string password, bool isSync)
        {
            throw new VmException(ModuleManager.NotConnected);
        }

        /// <summary>Every module of the solution, at any depth.</summary>
        public List<VmModule> GetAllModule()
        {
            var modules = new List<VmModule>();
            GetAllModule(modules);
            return modules;
        }

        IEnumerable<IVmModule> IVmSolution.GetAllModule()
        {
            return GetAllModule();
        }

        public List<string> GetAllModulePathList()
        {
            return GetAllModule().Select(p => p.ModuleDir).Where(p => !string.IsNullOrEmpty(p)).Distinct().ToList();
        }

        /// <summary>No solution is loaded, so none can run.</summary>
        public bool CheckBeforeRun(ref string reason)
        {
            reason = "No solution is loaded.";
            return false;
        }

        /// <summary>Whether changing a parameter runs the module, and a model change too.</summary>
        public static bool IsParamModifyExecute { get; set; }
        public static bool IsModelModifyExecute { get; set; }

        /// <summary>The IO standing for a value given from outside the solution.</summary>
        public static VmIO ExternIO { get; } = new VmIO { Name = "ExternInput" };

        public bool IsRunning { get; set; }

        /// <summary>The solution's custom module (024 keeps an ExternModule there).</summary>
        public object CustomModule { get; set; }

        /// <summary>A module, or a module's IO or extern node, by its path ("Flow1.Module2.[Display]").</summary>
        public override object this[string path]
        {
            get
            {
                // An empty path is the solution itself (the designer reads its run state so).
                if (string.IsNullOrEmpty(path))
                {
                    return path == null ? null : this;
                }
                VmModule module = GetAllModule().FirstOrDefault(p => path == p.FullPath);
                int dot = path.LastIndexOf('.');
                if (module != null || dot < 0)
                {
                    return module;
                }
                return (this[path.Substring(0, dot)] as VmModule)?[path.Substring(dot + 1)];
            }
        }
    }
}
