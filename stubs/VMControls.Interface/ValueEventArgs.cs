// Stand-in for the vision platform's VMControls.Interface.ValueEventArgs: the values of an IO after a run of its module.
using System;

namespace VMControls.Interface
{
    public class ValueEventArgs : EventArgs
    {
        public uint ExecuteCount { get; set; }

        public object Value { get; set; }
    }
}
