using System;

namespace GateWay.Data.Common
{
    /// <summary>Event data carrying one object, such as the item a control was clicked for.</summary>
    public class ObjectEventArgs : EventArgs
    {
        public object Param { get; set; }
    }

    public delegate void ObjectEventHandler(ObjectEventArgs e);
}
