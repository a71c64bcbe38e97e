using System;

namespace Apps.UIHelper.Extern
{
    /// <summary>
    /// Event data carrying one object (Param), such as a clicked tree node or the progress of a
    /// solution load; the same data as GateWay.Data.Common's, raised with a sender.
    /// </summary>
    public class ObjectEventArgs : GateWay.Data.Common.ObjectEventArgs
    {
    }

    public delegate void ObjectEventHandler(object sender, ObjectEventArgs e);

    /// <summary>The end of a solution load or save.</summary>
    public class EndEventArgs : EventArgs
    {
    }

    public delegate void EndEventHandler(object sender, EndEventArgs e);
}
