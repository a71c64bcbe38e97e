/*
 * Models one configurable gateway event for a data-bound UI: the communication device and device
 * address it is bound to, its input and output parameter lists, and links from output parameters
 * to input parameters. The BindDevice and BindAddress getters lazily create Enumeration objects
 * and rebuild their choice lists from CommunicationDeviceMgr.Instance on every read, with guard
 * flags that make the change handlers ignore these internal writes. User selections go through
 * BindDeviceChanged and BindAddressChanged into CurBindDeviceId and CurBindAddressId, then to the
 * virtual SetEventInfo, which here does nothing but return true. ChangeBindAddress lets outside
 * device edits clear or refresh the binding, and ModifyParams forwards parameter menu actions
 * through the EventParamChangeCallBack event.
 */
using VeldeDor.Controls;
using Apps.Localization;
using GateWay.XmlParser.ParamTab;
using static GateWayServer.GatewaySdkDefine;
using Mvvm.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace GateWayFramework
{
    /// <summary>
    /// Change notification comes from NotifyPropertyChangedBaseNode, and OnPropertyChanged is
    /// called with literal property names, so renaming a property also means updating the matching
    /// strings.
    /// </summary>
    public class EventDataItem : GateWay.Data.NotifyPropertyChangedBaseNode
    {
        #region 属性字段和构造函数
        private string name;
        private bool isSelected;

        /// <summary>
        /// Stays null until BindDevice is first read, and is created and subscribed to
        /// BindDeviceChanged only in that getter.
        /// </summary>
        public Enumeration _bindDevice = null;
        /// <summary>
        /// Holds the nNodeID of the bound device, not its position in the list; -1 means no device
        /// is bound.
        /// </summary>
        public int CurBindDeviceId = -1;
        //绑定的设备地址
        private bool curBindDeviceChange = true;
        /// <summary>
        /// Holds the Value of the chosen address entry; -1 means none. It is reset to -1 whenever a
        /// new device is picked.
        /// </summary>
        public int CurBindAddressId = -1;
        private Enumeration _bindAddress = null;
        private bool curBindeAddressChange = true;

        private bool _isReceiveType = false;
        private bool _isSendType = false;
        private bool _isGetEventList = false;

        /// <summary>
        /// Created on first read of EventMark.
        /// </summary>
        private GateWay.XmlParser.ParamTab.String eventMark;
        /// <summary>
        /// The limit applies to each parameter list separately and is checked only in
        /// AddCmdExecute; adding to the collections directly does not check it.
        /// </summary>
        public const int MaxItemCount = 32;
        /// <summary>
        /// The parameter lists are public fields and are also exposed through InputParams and
        /// OutputParams, whose setters replace the collection without raising a change
        /// notification.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ParamObject> _InputParams = new ObservableCollection<ParamObject>();
        public System.Collections.ObjectModel.ObservableCollection<ParamObject> _OutputParams = new ObservableCollection<ParamObject>();
        public int ItemIndex { get; set; }

        /// <summary>
        /// DisplayName subtracts 1000 from this value for receive events and 2000 for send events.
        /// </summary>
        public int NodeID { get; set; }

        public ProcessMethod EventType { get; set; }

        public ProcessType EventHandleWay { get; set; }


        /// <summary>
        /// 绑定的通讯设备
        /// </summary>
        public Enumeration BindDevice
        {
            // The choice list is rebuilt on every read so that devices added or removed since the
            // last read appear. The current value is saved, set to -1 while EnumEntrysA is
            // replaced, and then restored, with curBindDeviceChange false so that
            // BindDeviceChanged ignores all three writes.
            get
            {
                if (_bindDevice == null)
                {
                    _bindDevice = new Enumeration()
                    {
                        DisplayNameA = AppLocalizationService.GetLang("Lang_BindDevice"),
                        DescriptionA = AppLocalizationService.GetLang("Lang_BindDevice"),
                        AccessModeA = "O",
                        CurValueA = -1
                    };
                    // Subscribed only inside the null check, so the handler is attached once per
                    // item.
                    _bindDevice.OnCurValueChanged += BindDeviceChanged;
                }
                //事件提交的时候调用这个方法获取不到值，必须在执行这个方法的时候即可设置这个值为最新
                int temp = _bindDevice.CurValueA;
                curBindDeviceChange = false;
                _bindDevice.CurValueA = -1;
                _bindDevice.EnumEntrysA = GetAllCommunicateDevice();

                _bindDevice.CurValueA = temp;
                curBindDeviceChange = true;
                return _bindDevice;
            }
        }

        /// <summary>
        /// 绑定设备的地址
        /// </summary>
        public Enumeration BindAddress
        {
            get
            {
                if (_bindAddress == null)
                {
                    _bindAddress = new Enumeration()
                    {
                        DisplayNameA = AppLocalizationService.GetLang("Lang_BindAddress"),
                        DescriptionA = AppLocalizationService.GetLang("Lang_BindAddress"),
                        AccessModeA = "O",
                        CurValueA = -1
                    };
                    _bindAddress.OnCurValueChanged += BindAddressChanged;
                }
                int temp = _bindAddress.CurValueA;
                curBindeAddressChange = false;
                _bindAddress.CurValueA = -1;
                // GetAddressByDevice reads CurBindDeviceId, so the address list follows the bound
                // device and is empty when no device is bound.
                _bindAddress.EnumEntrysA = GetAddressByDevice();
                _bindAddress.CurValueA = temp;
                curBindeAddressChange = true;
                return _bindAddress;
            }
        }


        public bool IsDisAddress
        {
            get
            {
                // True only when a device is bound and the matching device in the manager has
                // IsAddAddress set. The device is looked up by nNodeID on every read.
                if (CurBindDeviceId > -1)
                {
                    var temp = CommunicationDeviceMgr.Instance.ItemsA.FirstOrDefault(x => (x as CommunicationDevice).nNodeID == CurBindDeviceId);
                    return temp != null && (temp as CommunicationDevice).IsAddAddress;
                }
                return false;
            }
        }

        public bool IsReceiveType
        {
            get { return _isReceiveType; }
            set
            {
                if (_isReceiveType != value)
                {
                    _isReceiveType = value;
                    this.OnPropertyChanged("IsReceiveType");
                }
                // Runs even when the value is unchanged, so IsSendType always ends as the opposite
                // of IsReceiveType. Setting IsSendType directly does not change IsReceiveType.
                IsSendType = !_isReceiveType;
            }
        }

        public bool IsSendType
        {
            get { return _isSendType; }
            set
            {
                if (_isSendType != value)
                {
                    _isSendType = value;
                    this.OnPropertyChanged("IsSendType");
                }
            }
        }

        public bool IsGetEventList
        {
            get { return _isGetEventList; }
            set
            {
                if (_isGetEventList != value)
                {
                    _isGetEventList = value;
                    this.OnPropertyChanged("IsGetEventList");
                }
            }
        }

        public string NameA
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    this.OnPropertyChanged("NameA");
                }
            }
        }

        public string DisplayName
        {
            get
            {
                // Example: a receive event with NodeID 1005 and NameA "Temp" shows "5 Temp", and a
                // send event with NodeID 2003 shows "3 Temp". No change notification is raised for
                // this property.
                int temp = 0;
                if (IsReceiveType)
                {
                    temp = NodeID - 1000;
                }
                else
                {
                    temp = NodeID - 2000;
                }
                return temp.ToString() + " " + NameA;
            }
        }

        public ObservableCollection<ParamObject> InputParams
        {
            get { return _InputParams; }
            set { _InputParams = value; }
        }

        public ObservableCollection<ParamObject> OutputParams
        {
            get { return _OutputParams; }
            set { _OutputParams = value; }
        }

        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                if ((value != this.isSelected))
                {
                    this.isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public virtual string DisplayType
        {
            // Returns the runtime type name, so a derived class shows its own name.
            get { return this.GetType().Name; }
        }
        #endregion

        #region 参数设置
        public GateWay.XmlParser.ParamTab.String EventMark
        {
            get
            {
                // Created on first read with an empty current value. Any later change to the value
                // triggers SetEventInfo through BindEventMarkChanged.
                if (eventMark == null)
                {
                    eventMark = new GateWay.XmlParser.ParamTab.String()
                    {
                        DisplayName = "事件标示",
                        Description = "事件标示",
                        AccessMode = "O",
                        CurValue = "",
                        DefaultValue = ""
                    };
                    this.eventMark.OnCurValueChanged += BindEventMarkChanged;
                }
                return this.eventMark;
            }
        }

        //存储出入参输出联动信息
        private Dictionary<string, string> pubSubRelation = new Dictionary<string, string>();

        /// <summary>
        /// 添加联动关系
        /// </summary>
        /// <param name="paramKey">输出参数的Key</param>
        /// <param name="paramVaule">输入参数的Value</param>
        public void AddRelation(string paramKey, string paramVaule)
        {
            // Keys are output parameter names and values are input parameter names. An existing
            // key is overwritten without checking the input name, but a new key is added only when
            // an input parameter named paramVaule exists; otherwise the call does nothing.
            if (pubSubRelation.ContainsKey(paramKey))
            {
                pubSubRelation[paramKey] = paramVaule;
            }
            else
            {
                if (InputParams.FirstOrDefault(x => x.NameA == paramVaule) != null)
                {
                    pubSubRelation.Add(paramKey, paramVaule);
                }
            }
        }
        /// <summary>
        /// 删除联动关系
        /// </summary>
        /// <param name="paramKey">输出参数的Key</param>
        public void DeleteRelation(string paramKey)
        {
            // Removing a key that is not present does nothing.
            if (pubSubRelation.ContainsKey(paramKey))
            {
                pubSubRelation.Remove(paramKey);
            }
        }

        public bool IsExitRelation(string paramkey)
        {
            return pubSubRelation.ContainsKey(paramkey);
        }

        public List<ParamObject> GetSubOutputParamObject(string paramValue)
        {
            // Returns null, not an empty list, when no output is linked to this input name.
            if (!pubSubRelation.ContainsValue(paramValue))
                return null;
            // Example: with relations out1→in1 and out2→in1, the value "in1" gives the keys out1
            // and out2, and only the output parameters whose NameA is still in OutputParams are
            // returned.
            var subParamKey = pubSubRelation.Where(x => x.Value == paramValue).Select(p => p.Key).ToList();
            return OutputParams.Where(x => subParamKey.Contains(x.NameA)).ToList();
        }
        #endregion

        #region 绑定设备及地址逻辑判断

        //获取所有通讯设备
        private ObservableCollection<object> GetAllCommunicateDevice()
        {
            // Each entry's Value is the device nNodeID, so CurValueA on the Enumeration holds a
            // node ID. ReservedProperty holds the position in ItemsA, and because items that are
            // not CommunicationDevice are skipped while i still counts, those positions can have
            // gaps.
            ObservableCollection<object> temp = new ObservableCollection<object>();
            for (int i = 0; i < CommunicationDeviceMgr.Instance.ItemsA.Count; i++)
            {
                var item = CommunicationDeviceMgr.Instance.ItemsA[i] as CommunicationDevice;
                if (item != null)
                {
                    EnumEntry temp2 = new EnumEntry();
                    temp2.Name = item.Name;
                    temp2.DisplayName = item.DisplayName;
                    temp2.Description = item.DisplayName;
                    temp2.Value = item.nNodeID;
                    temp2.ReservedProperty = i;
                    temp.Add(temp2);
                }
            }
            return temp;
        }

        //显示绑定设备的地址接口
        private ObservableCollection<object> GetAddressByDevice()
        {
            // Copies the bound device's own EnumEntrysA and keeps each index in ReservedProperty.
            // The result is empty when no device is bound, the device is not found, or
            // IsAddAddress is false.
            ObservableCollection<object> temp = new ObservableCollection<object>();
            if (CurBindDeviceId > -1)
            {
                var items = CommunicationDeviceMgr.Instance.ItemsA.FirstOrDefault(x => (x as CommunicationDevice).nNodeID == CurBindDeviceId);
                if (items != null && items as CommunicationDevice != null)
                {
                    var device = items as CommunicationDevice;
                    if (device.IsAddAddress)
                    {
                        for (int i = 0; i < device.EnumEntrysA.Count; i++)
                        {
                            EnumEntry temp2 = new EnumEntry();
                            temp2.Name = device.EnumEntrysA[i].Name;
                            temp2.DisplayName = device.EnumEntrysA[i].DisplayName;
                            temp2.Description = device.EnumEntrysA[i].DisplayName;
                            temp2.Value = device.EnumEntrysA[i].nNodeID;
                            //用来记录下标
                            temp2.ReservedProperty = i;
                            temp.Add(temp2);
                        }
                    }
                }
            }
            return temp;
        }

        //绑定设备值被改变
        public void BindDeviceChanged(object sender, EventArgs e)
        {
            if (!curBindDeviceChange)
                return;
            //如果值发生改变
            if ((sender as Enumeration).CurValueA > 0)
            {
                CurBindDeviceId = (sender as Enumeration).CurValueA;
                CurBindAddressId = -1;
                // A new device invalidates the old address, so the address selection is cleared
                // with its handler suppressed, which stops BindAddressChanged from running
                // SetEventInfo a second time.
                if (_bindAddress != null)
                {
                    curBindeAddressChange = false;
                    _bindAddress.CurValueA = -1;
                    curBindeAddressChange = true;
                }
            }
            SetEventInfo();
            this.OnPropertyChanged("IsDisAddress");
            // Makes the UI read BindAddress again, and that read rebuilds the address list for the
            // newly bound device.
            this.OnPropertyChanged("BindAddress");
        }

        //绑定设备地址值被改变
        public void BindAddressChanged(object sender, EventArgs e)
        {
            if (!curBindeAddressChange)
                return;
            //如果值发生改变
            if ((sender as Enumeration).CurValueA > 0)
            {
                CurBindAddressId = (sender as Enumeration).CurValueA;
            }
            SetEventInfo();
        }

        /// <summary>
        /// 处理后续事件不需要这么多次的调用
        /// </summary>
        /// <param name="deviceIndex"></param>
        /// <param name="addressIndex"></param>
        /// <param name="deviceOperate"></param>
        /// <param name="changeName"></param>
        public void ChangeBindAddress(int deviceIndex, int addressIndex, CommDeviceOperate deviceOperate, string changeName = null)
        {
            // An empty changeName means a device or address was deleted, and a non-empty one means
            // it was renamed. deviceIndex is compared with CurBindDeviceId, which holds a node ID.
            if (string.IsNullOrEmpty(changeName))
            {
                bool isChange = false;
                if (CurBindDeviceId == deviceIndex)
                {
                    if (deviceOperate == CommDeviceOperate.DeleteDevice)
                    {
                        // Deleting the bound device clears both IDs and both Enumerations with
                        // both handlers suppressed, so SetEventInfo runs once below rather than
                        // from each handler.
                        CurBindDeviceId = -1;
                        CurBindAddressId = -1;
                        curBindDeviceChange = false;
                        curBindeAddressChange = false;
                        if (_bindDevice != null)
                            _bindDevice.CurValueA = -1;
                        if (_bindAddress != null)
                            _bindAddress.CurValueA = -1;
                        curBindDeviceChange = true;
                        curBindeAddressChange = true;
                        isChange = true;
                    }
                    else if (deviceOperate == CommDeviceOperate.DeleteAddress)
                    {
                        // Deleting an address matters only when it is the address this event is
                        // bound to.
                        if (CurBindAddressId == addressIndex)
                        {
                            CurBindAddressId = -1;
                            curBindeAddressChange = false;
                            if (_bindAddress != null)
                                _bindAddress.CurValueA = -1;
                            curBindeAddressChange = true;
                            isChange = true;
                        }
                    }
                }
                // Raised in every case so that both choice lists are rebuilt, even when this
                // event's own binding was not affected.
                this.OnPropertyChanged("BindDevice");
                this.OnPropertyChanged("BindAddress");
                this.OnPropertyChanged("IsDisAddress");
                if (isChange)
                {
                    SetEventInfo();
                }
            }
            else
            {

                // Rename path: addressIndex 0 means the device itself was renamed, so only the
                // device list refreshes. A renamed bound address refreshes the address list. Both
                // checks require a positive index.
                if (CurBindDeviceId == deviceIndex && deviceIndex > 0 && addressIndex == 0)
                    this.OnPropertyChanged("BindDevice");
                if (CurBindAddressId == addressIndex && addressIndex > 0)
                    this.OnPropertyChanged("BindAddress");
            }
        }

        /// <summary>
        /// 事件标示发生变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void BindEventMarkChanged(object sender, EventArgs e)
        {

            SetEventInfo();
        }

        public bool IsParseWayValuechange = false;
        /// <summary>
        /// These tables convert UI-side values to the GatewaySdkDefine enums. Indexer lookups throw
        /// KeyNotFoundException for keys not listed. The keys here match ValueTypeA strings such as
        /// "int", which AddCmdExecute assigns by default.
        /// </summary>
        public Dictionary<string, GW_PF_eFIELD_TYPE> ValueTypeDict = new Dictionary<string, GW_PF_eFIELD_TYPE>
        {
            {"int",GW_PF_eFIELD_TYPE.FIELD_TYPE_INT},
            {"float",GW_PF_eFIELD_TYPE.FIELD_TYPE_FLOAT},
            {"string",GW_PF_eFIELD_TYPE.FIELD_TYPE_STRING},
            {"byte",GW_PF_eFIELD_TYPE.FIELD_TYPE_BYTE}
        };
        /// <summary>
        /// Maps six compare modes one to one.
        /// </summary>
        public Dictionary<CompareType, GW_PF_eCOMPARE_TYPE> CompareTypeDict = new Dictionary<CompareType, GW_PF_eCOMPARE_TYPE>
        {
            {CompareType.Equal,GW_PF_eCOMPARE_TYPE.COMPARE_TYPE_EQUAL},
            {CompareType.NotEqual,GW_PF_eCOMPARE_TYPE.COMPARE_TYPE_NOEQUAL},
            {CompareType.NotCompare,GW_PF_eCOMPARE_TYPE.COMPARE_TYPE_NO_COMPARE},
            {CompareType.UpTrigger,GW_PF_eCOMPARE_TYPE.COMPARE_TYPE_UP},
            {CompareType.DownTrigger,GW_PF_eCOMPARE_TYPE.COMPARE_TYPE_DOWN},
            {CompareType.ChangeTo,GW_PF_eCOMPARE_TYPE.COMPARE_TYPE_CHANGE},
        };
        public Dictionary<ProcessType, GW_PF_HANDLE_TYPE> HandleWayDict = new Dictionary<ProcessType, GW_PF_HANDLE_TYPE>
        {
            {ProcessType.String,GW_PF_HANDLE_TYPE.TYPE_STRING},
            {ProcessType.Byte,GW_PF_HANDLE_TYPE.TYPE_BYTES},
            {ProcessType.Script,GW_PF_HANDLE_TYPE.TYPE_SCRIPT}
        };
        /// <summary>
        /// Receive events use the ProtocolPrase and ProtocolAssembly methods, and send events use
        /// the DirectOutput and AssemblyOutput methods in SendEventWayDict. These are instance
        /// fields, so each item holds its own copy.
        /// </summary>
        public Dictionary<ProcessMethod, GW_PF_RECV_EVENT_TYPE> RecvEventWayDict = new Dictionary<ProcessMethod, GW_PF_RECV_EVENT_TYPE>
        {
            {ProcessMethod.ProtocolPrase,GW_PF_RECV_EVENT_TYPE.RECV_TYPE_ANALYSIS},
            {ProcessMethod.ProtocolAssembly,GW_PF_RECV_EVENT_TYPE.RECV_TYPE_ASSEMBLE}
        };
        public Dictionary<ProcessMethod, SEND_EVENT_TYPE> SendEventWayDict = new Dictionary<ProcessMethod, SEND_EVENT_TYPE>
        {
            {ProcessMethod.DirectOutput,SEND_EVENT_TYPE.EVENT_TYPETYPE_ONE},
            {ProcessMethod.AssemblyOutput,SEND_EVENT_TYPE.EVENT_TYPETYPE_TWO},
        };

        /// <summary>
        /// Raised only by ModifyParams.
        /// </summary>
        public event UpdateEventParamDelegate EventParamChangeCallBack = null;
        #endregion




        #region 数据提交逻辑判断
        public ICommand AddCommand
        {
            get
            {
                // Created on first read. The command parameter must be "input" or "output".
                if (_AddCommand == null)
                    _AddCommand = new DelegateCommand<string>(AddCmdExecute);
                return _AddCommand;
            }
        }
        private DelegateCommand<string> _AddCommand;

        public virtual void AddCmdExecute(string str)
        {
            // Any other string does nothing. A full list shows a warning box instead of adding.
            if (str == "input")
            {
                if (this.InputParams.Count >= MaxItemCount)
                {
                    VeldeDor.Controls.DorderixMessageBox.Show(AppLocalizationService.GetLang("最多添加") + " :" + MaxItemCount.ToString(),
                        VeldeDor.Controls.MessageButtons.Normal, VeldeDor.Controls.MessageIcons.Warning);
                }
                else
                {
                    ParamObject item = new ParamObject();
                    // The index is 1-based and taken from the count before adding, so after
                    // deletions it can repeat an existing index, while names stay unique through
                    // RulerName.
                    item.index = this.InputParams.Count() + 1;
                    item.NameA = RulerName(true);
                    item.IsInput = true;
                    item.ValueTypeA = "int";
                    item.SetParentNode(this);
                    this.InputParams.Add(item);
                    // Runs only after the new parameter is in the list, so overrides can see it.
                    SetModifyConfigRule(true);
                }
            }
            else if (str == "output")
            {
                if (this.OutputParams.Count >= MaxItemCount)
                {
                    VeldeDor.Controls.DorderixMessageBox.Show(AppLocalizationService.GetLang("最多添加") + " :" + MaxItemCount.ToString(),
                        VeldeDor.Controls.MessageButtons.Normal, VeldeDor.Controls.MessageIcons.Warning);
                }
                else
                {
                    ParamObject item = new ParamObject();
                    item.index = this.OutputParams.Count() + 1;
                    item.NameA = RulerName(false);
                    item.IsInput = false;
                    item.ValueTypeA = "int";
                    item.SetParentNode(this);
                    this.OutputParams.Add(item);
                    SetModifyConfigRule(false);
                }
            }
        }

        public string RulerName(bool isInput, int i = 1)
        {
            // Tries in1, in2 and so on, one level of recursion per name already taken. Example:
            // with in1 and in2 present, a call gives in3. Gaps are filled first, so if only in2
            // exists the result is in1.
            string tempName = isInput ? "in" : "out";
            tempName += i.ToString();
            var temp = isInput ? InputParams : OutputParams;
            if (temp.Any(p => p.NameA == tempName))
            {
                tempName = RulerName(isInput, i + 1);
            }
            return tempName;
        }

        /// <summary>
        /// 需要写接口给服务定制规则函数名
        /// </summary>
        /// <param name="isInput"></param>
        public virtual void SetModifyConfigRule(bool isInput)
        {
            // The base version ignores isInput and only calls SetEventInfo.
            SetEventInfo();
        }

        /// <summary>
        /// 设置事件基本信息接口
        /// </summary>
        public virtual bool SetEventInfo()
        {
            // Every binding, event mark and parameter change funnels here. The base version does
            // no work and reports success.
            return true;
        }
        #endregion

        #region 出入参上下文菜单的特别处理
        public void ModifyParams(object obj, EventParamOperate paramOperate)
        {
            // Wraps the object and the operation in OperateParams for the subscriber. With no
            // subscriber, the null-conditional call does nothing.
            EventParamChangeCallBack?.Invoke(new OperateParams()
            {
                ObjectParam = obj,
                ParamOperate = paramOperate
            });
        }
        #endregion
    }
}
