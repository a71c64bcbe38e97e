// Stand-in for the vision platform's VM.Core.VmModuleSet: a module holding modules (a procedure
// or a group).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VMControls.Interface;

namespace VM.Core
{
    public class VmModuleSet : VmModule, IVmModuleSet
    {
        /// <summary>The prefix of the keys of a set's own parameters.</summary>
        public static string HeadPathPre = "%";

        public List<VmModule> Modules { get; } = new List<VmModule>();

        public IList Children
        {
            get { return Modules; }
        }

        public override object this[string name]
        {
            get { return (object)Modules.FirstOrDefault(p => p.Name == name) ?? base[name]; }
        }

        /// <summary>Adds its modules and theirs, at every depth, to the list.</summary>
        public void GetAllModule(List<VmModule> modules)
        {
            foreach (VmModule module in Modules)
            {
                modules.Add(module);
                (module as VmModuleSet)?.GetAllModule(modules);
            }
        }
    }
}
