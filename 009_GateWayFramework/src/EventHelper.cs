namespace GateWayFramework
{
    using System;

    /// <summary>
    /// 事件帮助: events of the main window that other parts raise, by id with one parameter.
    /// The title bar handles MainWindowEvent_Save, a save made on closing that has finished.
    /// </summary>
    public static class EventHelper
    {
        public enum MainWindowEventId
        {
            MainWindowEvent_Save = 0
        }

        public static event Action<int, object> MainWindowEvent;

        public static void OnMainWindowEvent(int nEventType, object eventParam)
        {
            MainWindowEvent?.Invoke(nEventType, eventParam);
        }
    }
}
