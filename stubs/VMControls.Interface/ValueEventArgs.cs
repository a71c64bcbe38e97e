// Stand-in for the vision platform's VMControls.Interface.ValueEventArgs: the values of an IO after a run of its module.
using System;

namespace VMControls.Interface
{
    public class ValueEventArgs : EventArgs
    {
        public uint ExecuteCount { get; set; }

        public object Value { get; set; }

        /// <summary>The type of the value ("path", "polygon", "int", ...).</summary>
        public string ValueType { get; set; }
    }
}
