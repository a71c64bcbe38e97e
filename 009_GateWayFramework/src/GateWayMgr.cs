/*
 * Declares an empty manager type inheriting NotifyPropertyChangedBaseNode change notification.
 */
using log4net;

namespace GateWayFramework
{
    public class GateWayMgr : GateWay.Data.NotifyPropertyChangedBaseNode
    {
    }
}
