namespace GateWayFramework
{
    using Apps.Log;
    using GateWayCommonLib;
    using System;
    using static GateWayServer.GatewaySdkDefine;

    /// <summary>
    /// 标题菜单栏数据: the SDK's status events, which the first instance subscribes to.
    /// </summary>
    public partial class TitleMenueItemData
    {
        /// <summary>
        /// Once connected, and after each solution the gateway has loaded (from the load menu or
        /// by the program hosting it), the device, event and heartbeat lists are read again from the
        /// gateway, which counts as saved. A save that finishes while closing is told to the main
        /// window; one made before loading opens the file to load.
        /// </summary>
        public void EventStatusExecute(eEVENT_TYPE eventType, EVENT_STATUS eventStatus)
        {
            try
            {
                switch (eventType)
                {
                    case eEVENT_TYPE.EVENT_CONNECT:
                    case eEVENT_TYPE.EVENT_LOAD_SOLUTION_FINISHED:
                        if (eventStatus.stLoadParam.nErrCode == 0)
                        {
                            ClearAll();
                            GetAllParams();
                            ResetParamFlag();
                        }
                        break;
                    case eEVENT_TYPE.EVENT_SAVE_SOLUTION_FINISHED:
                        if (isClose)
                        {
                            isClose = false;
                            EventHelper.OnMainWindowEvent((int)EventHelper.MainWindowEventId.MainWindowEvent_Save, eventStatus.stSaveParam.nErrCode);
                        }
                        else if (isLoad)
                        {
                            isLoad = false;
                            CurrentUIHelper.Instance.GetDispatcher.BeginInvoke(new Action(() => OpenLoadFile()));
                        }
                        break;
                }
                UpdateTitleBar();
            }
            catch (Exception exp)
            {
                LogHelper.objLog.Error("EventStatusExecute is exception," + exp.ToString());
            }
        }
    }
}
