// Stand-in for the vision platform's VM.Core.VmFrameTreeBase: a named node of the solution tree
// (module or IO).
using VMControls.Interface;

namespace VM.Core
{
    public class VmFrameTreeBase : ModelBase, INameObject
    {
        public string Name { get; set; }

        public virtual string FullName
        {
            get { return Name; }
        }

        /// <summary>A node below this one by its name or path; none for a plain node.</summary>
        public virtual object this[string name]
        {
            get { return null; }
        }
    }
}
