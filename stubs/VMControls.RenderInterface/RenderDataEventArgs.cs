// Stand-in for the vision platform's VMControls.RenderInterface.RenderDataEventArgs: the values of a display object after a run, for drawing.
using System;

namespace VMControls.RenderInterface
{
    public class RenderDataEventArgs : EventArgs
    {
        public object Value { get; set; }

        public string ValueType { get; set; }

        public uint ExecuteCount { get; set; }

        public bool IsLowQuality { get; set; }
    }
}
