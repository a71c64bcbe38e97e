// Stand-in for the vision platform's VMControls.Interface.PropertyEventArgs: a property of a display object that changed.
using System;

namespace VMControls.Interface
{
    public class PropertyEventArgs : EventArgs
    {
        public string PropertyName { get; set; }
    }
}
