// Stand-in for the vision platform's VMControls.Interface.VmExternPathAttribute: the path name under a module of a class implementing IVmExternPath.
using System;

namespace VMControls.Interface
{
    [AttributeUsage(AttributeTargets.Class)]
    public class VmExternPathAttribute : Attribute
    {
        public VmExternPathAttribute(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
