/*
 * Keeps an observable list of gateway event items of one kind, receive or send, and backs the add,
 * rename, delete and selection commands the view binds to. The constructor subscribes to the SDK's
 * event-result notification. Each result is matched to an item by NodeID, and its raw bytes are
 * decoded into the output parameter of the same name, or into the input parameter of that name
 * when no output parameter matches. Items in the list have their parameter-change callback relayed
 * through this manager's EventParamChangeCallBack, which also reports deletions. Selecting an item
 * makes it current and, while its IsGetEventList flag is set, hands it to ReceiveDataItemMgr or
 * SendDataItemMgr according to its handle way. VmGetAllEvent loads the parameter types of both
 * event kinds from the SDK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using GateWayCommonLib;
using Apps.ErrorCode;
using VeldeDor.Controls;
using GateWayServer;
using GateWay.Data;
using System.Windows.Input;
using System.Collections.ObjectModel;

namespace GateWayFramework
{
    public class EventDataItemMgr : GwModule
    {

        /// <summary>
        /// Raised with whatever OperateParams an item reports through its own callback, and with a
        /// DeleteEvent operation after an item has been removed from the list.
        /// </summary>
        public event UpdateEventParamDelegate EventParamChangeCallBack = null;
        /// <summary>
        /// Holds the selected item typed as object; every user casts it to EventDataItem.
        /// </summary>
        private object CurEventItem;    //当前设备数据

        //接收\发送界面命令
        #region VM Command
        private Mvvm.Commands.DelegateCommand _AddCommand;
        /// <summary>
        /// ItemsA creates this list lazily and hooks CollectionChanged only in that case, so a list
        /// assigned here directly or through the ItemsA setter has no item callbacks relayed.
        /// </summary>
        public ObservableCollection<object> Items = null;

        #endregion

        /// <summary>
        /// AddEventItem refuses a new item once the list already holds this many.
        /// </summary>
        private const int MaxItemCount = 990;

        static EventDataItemMgr()
        {
        }

        /// <summary>
        /// Starts true because no item is current yet.
        /// </summary>
        private bool isNull = true;
        private bool _isReceiveVisiable = false;
        private bool _isSendVisiable = false;
        /// <summary>
        /// Only stored and reported through SelectedEventIndex; -1 is its starting value.
        /// </summary>
        private int _selectedEventIndex = -1;

        public EventDataItemMgr()
        {
            // Every result the SDK raises reaches this handler, which then filters by NodeID
            // against this instance's own items.
            GatewaySdkManager.Instance.EventReceiveDataEvent += Instance_EventReceiveDataEvent;
        }

        private void Instance_EventReceiveDataEvent(int nRecvEventId, string strEventName, int nEventType, GatewaySdkDefine.RECV_EVENT_OUTPUT_RESULT_SINGLE[] results)
        {
            // A null or empty result set changes nothing.
            if (results == null || results.Length == 0)
            {
                return;
            }

            // Only the first item whose NodeID equals the event id receives values; results for
            // ids not in this list are dropped.
            var obj = ItemsA.FirstOrDefault(p => p is EventDataItem && (p as EventDataItem).NodeID == nRecvEventId);
            if (obj != null)
            {
                EventDataItem dataItem = (EventDataItem)obj;
                for (int i = 0; i < results.Length; i++)
                {
                    string parmName = CommonTool.GeStringByByte(results[i].byParamName) ;
                    // Output parameters take priority: an input parameter is looked up only when
                    // no output parameter has this name, so at most one of the two is written
                    // below.
                    ParamObject op = dataItem.OutputParams.FirstOrDefault(x => x.NameA == parmName);
                    ParamObject inputParam = null;
                    if (op == null)
                    {
                        inputParam = dataItem.InputParams.FirstOrDefault(x => x.NameA == parmName);
                        if (inputParam == null)
                        {
                            // A name matching neither an output nor an input parameter is skipped.
                            continue;
                        }
                    }
                    
                    // Field types other than the four handled below leave this empty, and the
                    // matched parameter's result is then overwritten with an empty string.
                    string value = "";
                    if (results[i].eFieldType == GatewaySdkDefine.GW_PF_eFIELD_TYPE.FIELD_TYPE_INT)
                    {
                        // FIELD_TYPE_INT is read as a signed Int32 from the first four bytes. A
                        // stored 0xFFFFFFFF therefore shows as -1, not 4294967295.
                        value = BitConverter.ToInt32(results[i].uOutPutValue, 0).ToString();
                    }
                    else if (results[i].eFieldType == GatewaySdkDefine.GW_PF_eFIELD_TYPE.FIELD_TYPE_FLOAT)
                    {
                        // Read from the first four bytes and formatted with the current culture,
                        // so the decimal separator can vary between machines.
                        value =BitConverter.ToSingle(results[i].uOutPutValue, 0).ToString();
                    }
                    else if (results[i].eFieldType == GatewaySdkDefine.GW_PF_eFIELD_TYPE.FIELD_TYPE_STRING)
                    {
                        // The whole buffer is decoded with the system default encoding, and every
                        // NUL character is removed, not only trailing padding.
                        value = Encoding.Default.GetString(results[i].uOutPutValue).Replace("\0","");
                    }
                    else if (results[i].eFieldType == GatewaySdkDefine.GW_PF_eFIELD_TYPE.FIELD_TYPE_BYTE)
                    {
                        // Only nValueLen bytes are shown as hex, joined by a single space.
                        value = CommonTool.ByteToHexStr(results[i].uOutPutValue, results[i].nValueLen, " ", true);
                    }
                    if (op != null)
                    {
                        op.ParamResultA = value;
                    }
                    if (inputParam != null)
                    {
                        inputParam.ParamResultA = value;
                    }
                }
            }
        }

        /// <summary>
        /// The getter never returns null, since it creates the list on first access.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<object> ItemsA
        {
            get
            {
                if (Items == null)
                {
                    Items = new ObservableCollection<object>();
                    // Hooked here so that every item added to or removed from the lazily created
                    // list has its callback subscribed or unsubscribed.
                    Items.CollectionChanged += Items_CollectionChanged;
                }
                return Items;
            }

            set
            {
                Items = value;
                // Creation in the getter raises no notification; only this setter does.
                OnPropertyChanged("ItemsA");
            }
        }
        /// <summary>
        /// The list is expected to hold only EventDataItem objects: `as` gives null for anything
        /// else and the member access then throws.
        /// </summary>
        void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var obj in e.OldItems)
                {
                    (obj as EventDataItem).EventParamChangeCallBack -= Obj_EventParamChangeCallBack;
                }
            }

            if (e.NewItems != null)
            {
                foreach (var obj in e.NewItems)
                {
                    (obj as EventDataItem).EventParamChangeCallBack +=Obj_EventParamChangeCallBack;
                }
            }
        }

        public object CurEventItemA//当前设备数据
        {
            get
            {
                return CurEventItem;
            }

            set
            {
                CurEventItem = value;
                // Recomputed on every assignment, so IsNull always follows the current item.
                IsNull = CurEventItemA == null;
                OnPropertyChanged("CurEventItemA");
            }
        }

        public bool IsNull//当前设备是否为空值，空值的情况下，整个界面隐藏
        {
            get
            {
                return isNull;
            }

            set
            {
                isNull = value;
                OnPropertyChanged("IsNull");
            }
        }

        /// <summary>
        /// Which events the manager holds: recieve (0) or send (1).
        /// </summary>
        public enum eventType
        {
            recieve = 0,
            send = 1
        }

        /// <summary>
        /// Decides which add dialog opens, the SendOrRec value and how AddEventItem flags new
        /// items; it defaults to recieve.
        /// </summary>
        public eventType EventType
        {
            get;
            set;
        }

        #region VM Command
        public ICommand AddCommand
        {
            get
            {
                // Created once on first access and reused afterwards.
                if (_AddCommand == null)
                    _AddCommand = new Mvvm.Commands.DelegateCommand(AddCmdExecute);

                return _AddCommand;
            }
        }

        public bool IsReceiveVisiable
        {
            get
            {
                return _isReceiveVisiable;
            }

            set
            {
                // Notifies only on an actual change.
                if (value != _isReceiveVisiable)
                {
                    _isReceiveVisiable = value;
                    OnPropertyChanged("IsReceiveVisiable");
                }
            }
        }

        public bool IsSendVisiable
        {
            get
            {
                return _isSendVisiable;
            }

            set
            {
                if (value != _isSendVisiable)
                {
                    _isSendVisiable = value;
                    OnPropertyChanged("IsSendVisiable");
                }
            }
        }

        public int SelectedEventIndex
        {
            get
            {
                return _selectedEventIndex;
            }

            set
            {
                if (_selectedEventIndex != value)
                {
                    _selectedEventIndex = value;
                    OnPropertyChanged("SelectedEventIndex");
                }
            }
        }

        /// <summary>
        /// Computed on every read and not raised by the list itself, so AddEventItem and
        /// DeleteDeviceCmdExecute raise "IsEmpty" explicitly.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return ItemsA.Count <= 0;
            }
        }
        #endregion

        #region Command Action

        /// <summary>
        /// Only opens the matching dialog; nothing is added to the list here.
        /// </summary>
        private void AddCmdExecute()
        {
            AddEvent dlg;
            if (EventType == eventType.recieve)
            {
                dlg = new AddReceiveEvent();
                dlg.SendOrRec = EventSendOrRec.EventReceive;
            }
            else
            {
                dlg = new AddSendEvent();
                dlg.SendOrRec = EventSendOrRec.EventSend;
            }

            WindowManager.ShowDialog("AddEventDlg", dlg);
        }

        public void AddEventItem(EventDataItem obj)
        {
            if (obj == null)
            {
                return;
            }
            // With 990 items already present the user gets a warning and the item is discarded.
            if (ItemsA.Count >= MaxItemCount)
            {
                DorderixMessageBox.Show(Apps.Localization.AppLocalizationService.GetLang("最多添加") + " :" + MaxItemCount.ToString(), icons: MessageIcons.Warning);
                return;
            }

            if (EventType == eventType.recieve)
            {
                obj.NameA = obj.NameA;
                // ItemIndex is the count before adding, so the fourth item gets 3; indices are not
                // renumbered when an item is deleted.
                obj.ItemIndex = ItemsA.Count();
                obj.IsReceiveType = true;
                // The visibility flags are set true here and never reset to false by this class.
                IsReceiveVisiable = true;
            }
            else if (EventType == eventType.send)
            {
                obj.NameA = obj.NameA;
                obj.ItemIndex = ItemsA.Count();
                obj.IsReceiveType = false;
                IsSendVisiable = true;
            }

            // Adding raises CollectionChanged, which subscribes the item's callback before it
            // becomes current below.
            ItemsA.Add(obj);
            if (ItemsA.Count > 0)
            {
                // The newly added item becomes current and is marked selected; the previously
                // current item's IsSelected is left unchanged here.
                CurEventItemA = ItemsA[ItemsA.Count-1];
                (CurEventItemA as EventDataItem).IsSelected = true;
            }
            OnPropertyChanged("IsEmpty");
        }

        private void Obj_EventParamChangeCallBack(OperateParams operateParams)
        {
            // Relays an item's parameter change unchanged to this manager's listeners.
            if (EventParamChangeCallBack != null)
            {
                EventParamChangeCallBack(operateParams);
            }
        }

        #endregion

        #region VM Command
        private Mvvm.Commands.DelegateCommand<object> _selectedChangedCommand;
        // 选中变化命令
        public ICommand SelectedChangedCommand
        {
            get
            {
                if (_selectedChangedCommand == null)
                    _selectedChangedCommand = new Mvvm.Commands.DelegateCommand<object>(SelectChangedExecute);

                return _selectedChangedCommand;
            }
        }

        /// <summary>
        /// 选中项命令变更
        /// </summary>
        /// <param name="obj"></param>
        public void SelectChangedExecute(object obj)
        {
            // A null argument leaves the selection unchanged.
            if (obj != null)
            {
                EventDataItem dataItem = null;
                
                if (CurEventItemA != null)
                {
                    var changeIndex = (CurEventItemA as EventDataItem).ItemIndex;
                    // Reselecting the item that is already current, compared by NodeID, returns
                    // before GetEventContent can run again.
                    if ((CurEventItemA as EventDataItem).NodeID == (obj as EventDataItem).NodeID)
                    {
                        return;
                    }

                    // The previous current item is found again by its ItemIndex, and its
                    // IsParseWayValuechange flag stays true while the selection switches and
                    // GetEventContent runs, then is reset to false at the end.
                    var item = ItemsA.FirstOrDefault(p => p is EventDataItem && (p as EventDataItem).ItemIndex == changeIndex);
                    if (item != null)
                    {
                        dataItem = (EventDataItem)item;
                        dataItem.IsParseWayValuechange = true;
                    }
                }
                    
                // Assigning through the property also updates IsNull and notifies the view.
                CurEventItemA = obj;

                if (CurEventItemA != null)
                {
                    (CurEventItemA as EventDataItem).IsSelected = true;


                    GetEventContent(CurEventItemA as EventDataItem);
                }

                if(dataItem != null)
                {
                    dataItem.IsParseWayValuechange = false;
                }
            }
        }
        #endregion

        //改变绑定地址对应的名称
        public void ChangeBindDeviceAddress(int deviceIndex, int addressIndex, CommDeviceOperate deviceOperate, string changeName = null)
        {
            if (ItemsA != null)
            {
                // Each item applies the binding change itself with the same arguments.
                foreach (var item in ItemsA)
                {
                    (item as EventDataItem).ChangeBindAddress(deviceIndex, addressIndex, deviceOperate, changeName);
                }
            }
        }

        #region VM Command

        private Mvvm.Commands.DelegateCommand _deleteDeviceCommand;
        public ICommand DeleteDeviceCommand { 
            get{
                if (_deleteDeviceCommand == null)
                    _deleteDeviceCommand = new Mvvm.Commands.DelegateCommand(DeleteDeviceCmdExecute);

                return _deleteDeviceCommand;
            } 
        }

        private void DeleteDeviceCmdExecute()
        {
            if (CurEventItemA == null)
            {
                return;
            }
            EventDataItem item = CurEventItemA as EventDataItem;
            if (item != null)
            {
                // Overwritten by whichever SDK delete call matches the item's type.
                int retCode = -1;
                if (item.IsReceiveType)
                {
                    // The SDK deletion comes first; the list changes only when it returns 0.
                    retCode = GatewaySdkManager.Instance.GW_DeleteRecvEvent(item.NodeID);
                }
                else
                {
                    retCode = GatewaySdkManager.Instance.GW_DeleteSendEvent(item.NodeID);
                }

                // On a nonzero code the error text is shown and the item stays in the list and
                // stays current.
                if (retCode != 0)
                {
                    DorderixMessageBox.Show("删除事件失败,ErrorCode:" + ErrorCodeInfo.GetErrorInfo(retCode), icons: MessageIcons.Error);
                    return;
                }
                // Removal raises CollectionChanged, which unsubscribes the item's callback.
                ItemsA.Remove(item);
                if (EventParamChangeCallBack != null)
                {
                    // Listeners receive the removed item itself together with a DeleteEvent
                    // operation.
                    OperateParams operateParams = new OperateParams();
                    operateParams.ObjectParam = item;
                    operateParams.ParamOperate = EventParamOperate.DeleteEvent;
                    EventParamChangeCallBack(operateParams);
                }
            }

            // The current item is cleared once it has left the list, and the last remaining event,
            // if any, becomes current.
            if (!ItemsA.Contains(CurEventItemA))
            {
                CurEventItemA = null;
                if (ItemsA.Count > 0)
                {
                    // With the current item already cleared, SelectChangedExecute skips the
                    // previous-item lookup and the same-NodeID check, so the new selection always
                    // goes through GetEventContent.
                    SelectChangedExecute(ItemsA[ItemsA.Count - 1]);
                }
            }

            OnPropertyChanged("IsEmpty");
        }
        #endregion VM Command End

        #region VM修改设备名称
        private Mvvm.Commands.DelegateCommand _ModifyDeviceCommand;
        public ICommand ModifyDeviceCommand
        {
            get
            {
                if (_ModifyDeviceCommand == null)
                    _ModifyDeviceCommand = new Mvvm.Commands.DelegateCommand(ModifyDeviceCmdExecute);

                return _ModifyDeviceCommand;
            }
        }

        /// <summary>
        /// Only shows the rename dialog, prefilled with the current item's name and told whether
        /// events are of the receive kind; nothing is renamed here.
        /// </summary>
        private void ModifyDeviceCmdExecute()
        {
            if (CurEventItemA == null)
            {
                return;
            }

            ModifyEventName dlg = new ModifyEventName(EventType == eventType.recieve);

            string name = "";
            EventDataItem item = CurEventItemA as EventDataItem;
            if (item != null)
            {
                name = item.NameA;
            }
            dlg.EventName = name;

            WindowManager.ShowDialog("ModifyEventDlg", dlg);
        }
        #endregion VM修改设备名称

        #region 获取choice中的内容
        public void GetEventContent(EventDataItem Item)
        {
            // The flag makes this a one-time load per item: it is cleared at the end, so later
            // selections do nothing until it is set again.
            if (Item.IsGetEventList == true)
            {
                if (Item == null)
                {
                    return;
                }

                if (Item.IsReceiveType == true)
                {
                    // HandleWayDict maps the item's EventHandleWay to an SDK handle type; receive
                    // items support string, script and bytes.
                    if (Item.HandleWayDict[Item.EventHandleWay] == GatewaySdkDefine.GW_PF_HANDLE_TYPE.TYPE_STRING)
                    {
                        ReceiveDataItemMgr.Instance.AddRecvStr(Item);
                    }
                    else if (Item.HandleWayDict[Item.EventHandleWay] == GatewaySdkDefine.GW_PF_HANDLE_TYPE.TYPE_SCRIPT)
                    {
                        ReceiveDataItemMgr.Instance.AddRecvScript(Item);
                    }
                    else if (Item.HandleWayDict[Item.EventHandleWay] == GatewaySdkDefine.GW_PF_HANDLE_TYPE.TYPE_BYTES)
                    {
                        ReceiveDataItemMgr.Instance.AddRecvBytes(Item);
                    }
                }
                else if (Item.IsSendType == true)
                {
                    if (Item.HandleWayDict[Item.EventHandleWay] == GatewaySdkDefine.GW_PF_HANDLE_TYPE.TYPE_STRING)
                    {
                        SendDataItemMgr.Instance.AddSendStr(Item);
                    }
                    else if (Item.HandleWayDict[Item.EventHandleWay] == GatewaySdkDefine.GW_PF_HANDLE_TYPE.TYPE_SCRIPT)
                    {
                        SendDataItemMgr.Instance.AddSendScript(Item);
                    }
                }
                Item.IsGetEventList = false;
            }
        }
        #endregion

        #region 获取所有的事件
        public void VmGetAllEvent()
        {
            GatewaySdkDefine.EVENT_ID stRecvEventId = default(GatewaySdkDefine.EVENT_ID);
            Dictionary<int, Dictionary<string, string>> dictRecvEvent = new Dictionary<int, Dictionary<string, string>>();
            GatewaySdkDefine.EVENT_ID stSendEventId = default(GatewaySdkDefine.EVENT_ID);
            Dictionary<int, Dictionary<string, string>> dictSendEvent = new Dictionary<int, Dictionary<string, string>>();
            // Receive events are queried first; the send query runs only when this call returned
            // 0.
            int iRet = GatewaySdkManager.Instance.GetEventId((int)GatewaySdkDefine.MODULE_NODE_TYPE.NODE_TYPE_RECVEVENT, ref stRecvEventId);
            if (iRet == 0)
            {
                // A result with zero parameters skips fetching parameter types, and nothing is
                // passed to ReceiveDataItemMgr.
                if (stRecvEventId.nParamNum != 0)
                {
                    GatewaySdkManager.Instance.GetEventParamType(stRecvEventId, (int)GatewaySdkDefine.MODULE_NODE_TYPE.NODE_TYPE_RECVEVENT, ref dictRecvEvent);
                    ReceiveDataItemMgr.Instance.AddRecvEvent(dictRecvEvent);
                }
                iRet = GatewaySdkManager.Instance.GetEventId((int)GatewaySdkDefine.MODULE_NODE_TYPE.NODE_TYPE_SENDEVENT, ref stSendEventId);
            }
            // iRet now holds the send query's result, or still the failed receive code if that
            // query failed, in which case send events are not loaded.
            if (iRet == 0)
            {
                if (stSendEventId.nParamNum != 0)
                {
                    GatewaySdkManager.Instance.GetEventParamType(stSendEventId, (int)GatewaySdkDefine.MODULE_NODE_TYPE.NODE_TYPE_SENDEVENT, ref dictSendEvent);
                    SendDataItemMgr.Instance.AddSendEvent(dictSendEvent);
                }
            }
        }
        #endregion
    }
}
