// Stand-in for the vision platform's VMControls.Interface.IVmIO: an input or output of a module.
using System;

namespace VMControls.Interface
{
    public interface IVmIO
    {
        string Name { get; }

        /// <summary>The name shown for it.</summary>
        string CustomName { get; }

        string FullName { get; }

        string TypeName { get; }

        object Tag { get; set; }

        object Parent { get; }

        IVmModule Owner { get; }

        void UnBindingGlobalVariable();

        /// <summary>Raised with the values of each run.</summary>
        event EventHandler<ValueEventArgs> ValueChanged;
    }
}
