// Stand-in for the vision platform's VM.Core.VmSolution: the loaded solution, the top module set.
// With no platform no solution is loaded: it has no modules, finds nothing by path and never runs.
using System.Linq;

namespace VM.Core
{
    public class VmSolution : VmModuleSet
    {
        public static VmSolution Instance { get; } = new VmSolution();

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
                if (string.IsNullOrEmpty(path))
                {
                    return null;
                }
                var all = new System.Collections.Generic.List<VmModule>();
                GetAllModule(all);
                VmModule module = all.FirstOrDefault(p => path == p.FullPath);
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
