/*
 * Distinguishes sending events from receiving events, with explicit values zero and one.
 */
using GateWay.Data;
using GateWayServer;

namespace GateWayFramework
{
    /// <summary>
    /// 事件Send/Receive枚举
    /// </summary>
    public enum EventSendOrRec
    {
        EventSend = 0,
        EventReceive = 1
    }

}
