/*
 * Holds the view model behind one gateway communication device node: its connection, trigger,
 * polling and auto-reconnect flags, the addresses (registers) beneath it, and the grid data set
 * that lays those addresses out. UI commands call the GatewaySdkManager singleton with the
 * device's nNodeID and an address id, and most roll local state back when the SDK returns a
 * non-zero code. Received bytes enter through ShowRecvMsg into a bounded history guarded by
 * CommunicationDeviceMgr.lockObj, and RecvMsgRecord shows them as hex or text, either appended
 * from updataIndex or rebuilt in full after old entries are dropped. Adding an address registers
 * it with the SDK first, then places it in the grid, and deletes the SDK address again if the grid
 * rejects it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.NetworkInformation;
using System.Windows.Input;
using VeldeDor.Controls;
using GateWayCommonLib;
using Apps.ErrorCode;
using Apps.Log;
using GateWayServer;
using GateWay.XmlParser.ParamTab;
using Mvvm.Commands;
using System.Windows.Controls;
using System.Linq;
using GateWay.Localization;
using Apps.Localization;
using GateWay.XmlUI.ParamTab;
using GateWay.XmlParser;
using System.Windows;
using System.Diagnostics;
using System.ComponentModel;
using System.IO;
using System.Reflection;

namespace GateWayFramework
{
    /// <summary>
    /// A tree node for one device. nNodeID, which this class does not declare, is the device id
    /// passed as the module id to every SDK call here, and -1 in the address slot targets a
    /// device-level parameter.
    /// </summary>
    public class CommunicationDevice : ModuleTagInfo, ITreeNode
    {
        /// <summary>
        /// Grid style places addresses in rows of ten counted from the data set's HeadAddress. List
        /// style treats the head as 0 and skips the grid range check in CheckGridVisible.
        /// GetAddressStyle picks list style when the PLC address category holds an AddressDataSetA.
        /// </summary>
        public enum AddressStyle
        { 
            GRID_STYLE = 1,
            LIST_STYLE = 2,
        }

        /// <summary>
        /// Codes returned by AddAddressToGrid and CheckGridVisible, where 0 means accepted. Callers
        /// compare against these values to choose between the conflict message and the
        /// address-error message.
        /// </summary>
        public enum GridErrorType
        {
            GridConflict = 1,
            GridOverFlow = 2,
        }

        #region //PLC参数配置
        public const int PORT_MIN = 0;
        /// <summary>
        /// AddAddressCmdExecute warns and opens no dialog once EnumEntrysA already holds this many
        /// addresses.
        /// </summary>
        public const int MAX_ADDRESS_COUNT = 60;

        public const int SLOT_MIN = 0;
        public const int SLOT_MAX = 255;
        #endregion
        private CommunicationType commType;
        private bool isEnabled;                         // 设备是否启用
        private bool isSelected;
        private bool isExpanded;

        /// <summary>
        /// Last state the SDK has accepted for each toggle. Each stays null until the matching
        /// property is first assigned, and that first value becomes the baseline. The command
        /// handlers compare the live property with it to tell whether the user changed the toggle.
        /// </summary>
        private bool? oldConnectedStatus = null;     // 连接状态
        private bool? oldTriggerStatus = null;       // 触发状态
        private bool? oldPollingStatus = null;          // 轮询状态
        private bool? oldAutoReconnectStatus = null;    // 自动重连状态
        /// <summary>
        /// Read by AddAddressToGrid, ModifyAddressInfo and CheckGridVisible to decide whether grid
        /// offsets from HeadAddress apply.
        /// </summary>
        public CommunicationDevice.AddressStyle style = CommunicationDevice.AddressStyle.GRID_STYLE;    // 界面显示风格
        // 临时变量
        private bool isClickCloseConnect = false; // 在关闭连接时的处理
        /// <summary>
        /// isClickCloseConnect is set by ConnectCmdExecute to the inverse of IsConnected at the
        /// moment the command runs, so it is true when the requested state is disconnected.
        /// </summary>
        private bool isClickCloseTrigger = false; // 在关闭连接时的处理
        // 临时变量
        private bool isConnected;                       // 连接状态
        private bool isTriggerProcess;                  // 触发状态
        private bool isPolled;                          // 轮询状态
        private bool isAutoReconnect = true;            // 自动重连状态
        /// <summary>
        /// Visibility is kept as the name of a System.Windows.Visibility value, so it starts as
        /// "Collapsed", and bindings receive a string.
        /// </summary>
        private string isAutoReconnectVisiable = System.Windows.Visibility.Collapsed.ToString();            // 自动重连可见性
        private string isSlotNumVisible = System.Windows.Visibility.Collapsed.ToString();// 是否显示槽位号

        private int index;
        private int recvMsgRecordLen;                   // 接收数据显示数量
        /// <summary>
        /// Index of the first ChszRecvRecord entry not yet appended to RecvMsgRecord.
        /// UpdateShowText appends from here, and both render methods set it to the record count
        /// when they finish.
        /// </summary>
        public int updataIndex = 0;                     // 用于记录上一次更新到哪里
        /// <summary>
        /// True while the text can be extended by appending. Dropping the oldest message shifts
        /// every index and the "#n" numbering, so ShowRecvMsg clears this flag and the next render
        /// rebuilds everything through ShowTypeChanged, which sets it back to true.
        /// </summary>
        private bool isUpdata = true;                   // 用于标记是否可以增量更新，增量跳出

        private string oldName;                         // 设备命名
        private string name;
        private string nodeID;

        /// <summary>
        /// Serialises the toggle command handlers only. The receive history uses the shared
        /// CommunicationDeviceMgr.lockObj instead.
        /// </summary>
        private object lockObj = new object();

        private string OldValue;                        // 旧的接收数据显示

        public byte[] ChszRecvCurMsg { get; set; } // 当前接收数据(二进制)
        /// <summary>
        /// ChszRecvRecord and ChszRecvTime run in parallel: entry i of each is one received message
        /// and its timestamp, and every removal takes the same index from both.
        /// </summary>
        public List<List<byte>> ChszRecvRecord { get; set; }    // 历史接收数据(二进制)
        public List<string> ChszRecvTime { get; set; } // 接收数据时间集合
        /// <summary>
        /// Total byte count of all messages in ChszRecvRecord. It is raised on every add and
        /// lowered on every removal so it can be compared with CommunicationDeviceMgr.RECV_MAX.
        /// </summary>
        public int RecvLen = 0;

        private string recvMsgRecord;                   // 历史接收数据(字符串)
        //
        private AddressDataSetBase _addressDataSet = null;
        
        /// <summary>
        /// Found lazily by GetAddressDataSet on first read. A null result is not stored, so each
        /// later read searches the parameter tabs again until a data set exists.
        /// </summary>
        public AddressDataSetBase addressDataSet
        {
            get 
            {
                if (null == _addressDataSet)
                {
                    _addressDataSet = GetAddressDataSet();
                }
            
                return _addressDataSet;
            }
        }

        private AddressInfo addressOldInfo = null;
        /// <summary>
        /// 绑定到界面显示软元件曲线的集合
        /// </summary>
        public ObservableCollection<AddressObject> _AddressParams = new ObservableCollection<AddressObject>();

        /// <summary>
        /// One AddressObject per address for the curve display, with IndexA numbered 1, 2, 3… in
        /// list order. AddAddress appends with Count + 1, and RemoveAddress renumbers after a
        /// removal.
        /// </summary>
        public ObservableCollection<AddressObject> AddressParams
        {
            get
            {
                return _AddressParams;
            }
            set
            {
                _AddressParams = value;
            }
        }
         private int curAddressNum = 0;
        /// <summary>
        /// Mirrors EnumEntrysA.Count after each add or remove, and raises a change notification
        /// only when the number actually changes.
        /// </summary>
        public int CurAddressNum
        { 
            get { return curAddressNum; }
            set
            { 
                if (value == curAddressNum)
                    return;
                curAddressNum = value;
                OnPropertyChanged("CurAddressNum");
            }
        }

        private bool isAddAddress = false;
        public bool IsAddAddress
        {
            set
            {
                if (this.isAddAddress == value)
                    return;
                this.isAddAddress = value;
                OnPropertyChanged("IsAddAddress");
            }
            get
            {
                return this.isAddAddress;
            }
        }

        #region NewCommand
        private DelegateCommand connectCommand = null;
        private DelegateCommand triggerCommand = null;
        private DelegateCommand pollingCommand = null;
        private DelegateCommand autoReconnectCommand = null;
        private DelegateCommand<object> addressDelCommand = null;
        private DelegateCommand<object> addAddressCommand = null;
        private DelegateCommand<object> addressClickedCommand = null;
        private DelegateCommand<object> addressHistoryDataCommand = null;
        private DelegateCommand clearAllCommand = null;
        private DelegateCommand sendTestCommand = null;// 测试发送

        // 手动同步数据
        private DelegateCommand dataSynCommand = null;
        #endregion

        /// <summary>
        /// Starts disconnected and enabled, with index -1 until a caller assigns a position. nodeID
        /// is a fresh GUID string, so it differs for every instance.
        /// </summary>
        public CommunicationDevice()
        {
            this.commType = CommunicationType.None;
            this.isSelected = false;
            this.isConnected = false;
            this.isEnabled = true;
            this.oldConnectedStatus = null;
            this.oldTriggerStatus = null;
            this.index = -1;
            this.nodeID = Guid.NewGuid().ToString(); // 设备唯一标识符
            this.ChszRecvCurMsg = new byte[1024];    // 初始化接收数据长度
        }

        public bool IsClickCloseConnect
        {
            get { return isClickCloseConnect; }
        }

        public bool IsClickCloseTrigger
        {
            get { return isClickCloseTrigger; }
        }

        public CommunicationType CommType
        {
            get { return this.commType; }
            set { this.commType = value; }
        }

        public string DisplayName
        {
            // Joins the SDK id and the name with a space, for example id 3 and name "PLC1" give "3
            // PLC1".
            get { return nNodeID.ToString() + " " + Name; }
        }

        public string DisplayNameA
        {
            get { return DisplayName; }
        }

        /// <summary>
        /// The first assignment also records the baseline in oldConnectedStatus. On a real change
        /// the parameter tabs are made read-only while connected (SetParamEnable(!value)), so
        /// AlgorithmItems must already be assigned by then. ConnectCmdExecute reverts through this
        /// setter when the SDK refuses.
        /// </summary>
        public bool IsConnected
        {
            get { return isConnected; }
            set
            {
                if (oldConnectedStatus == null)
                {
                    oldConnectedStatus = value;
                }
                if (value != isConnected)
                {
                    Debugger.Log(0, null, "CommManagerUI：set connect status [" + value.ToString() + "], old value [" + isConnected.ToString() + "]");

                    // 设置实际状态
                    isConnected = value;

                    // 更新参数窗口编辑状态
                    AlgorithmItems.SetParamEnable(!value);
                    OnPropertyChanged("IsConnected");
                }
            }
        }

        public bool IsAddress
        {
            get { return false; }
        }

        /// <summary>
        /// Same pattern as IsConnected without the parameter lock: the first value becomes the
        /// baseline, and later values notify only when they differ. IsPolled and IsAutoReconnect
        /// below follow it too.
        /// </summary>
        public bool IsTriggerProcess
        {
            get { return isTriggerProcess; }
            set
            {
                if (oldTriggerStatus == null)
                {
                    oldTriggerStatus = value;
                }
                if (value != isTriggerProcess)
                {
                    // 设置实际状态
                    isTriggerProcess = value;
                    OnPropertyChanged("IsTriggerProcess");
                }
            }
        }

        public bool IsPolled
        {
            get { return isPolled; }
            set
            {
                if (oldPollingStatus == null)
                {
                    oldPollingStatus = value;
                }
                if (value != isPolled)
                {
                    // 设置实际状态
                    isPolled = value;
                    OnPropertyChanged("IsPolled");
                }
            }
        }

        public bool IsAutoReconnect
        {
            get { return isAutoReconnect; }
            set
            {
                if (oldAutoReconnectStatus == null)
                {
                    oldAutoReconnectStatus = value;
                }
                if (value != isAutoReconnect)
                {
                    // 设置实际状态
                    isAutoReconnect = value;
                    OnPropertyChanged("IsAutoReconnect");
                }
            }
        }

        public string IsAutoReconnectVisiable
        {
            get { return isAutoReconnectVisiable; }
            set
            {
                // A null backing field takes the value directly; otherwise notification fires only
                // when the string changes.
                if (isAutoReconnectVisiable == null) { isAutoReconnectVisiable = value; }

                if (value != isAutoReconnectVisiable)
                {
                    // 设置实际状态
                    isAutoReconnectVisiable = value;
                    OnPropertyChanged("IsAutoReconnectVisiable");
                }
            }
        }

        public string IsSlotNumVisible
        {
            get { return isSlotNumVisible; }
            set
            {
                if (isSlotNumVisible == null) { isSlotNumVisible = value; }

                if (value != isSlotNumVisible)
                {
                    // 设置实际状态
                    isSlotNumVisible = value;
                    OnPropertyChanged("IsSlotNumVisible");
                }
            }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                if (value != isEnabled)
                {
                    isEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }
        }

        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        /// <summary>
        /// 设备历史接收数据条数
        /// </summary>
        public int RecvMsgRecordLen
        {
            get
            {
                return recvMsgRecordLen;
            }
            set
            {
                if (value != recvMsgRecordLen)
                {
                    recvMsgRecordLen = value;
                }
            }
        }

        /// <summary>
        /// 设备当前接收数据条数
        /// </summary>
        public int RecvMsgCurrentLen
        {
            get;
            set;
        }

        /// <summary>
        /// 设备当前接收数据
        /// </summary>
        public string RecvMsgCurrent
        {
            get;
            set;
        }

        /// <summary>
        /// 设备历史接收数据
        /// </summary>
        public string RecvMsgRecord
        {
            get
            {
                return recvMsgRecord;
            }
            set
            {
                if (value != recvMsgRecord)
                {
                    recvMsgRecord = value;
                    OnPropertyChanged("RecvMsgRecord");
                }
            }
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        public string SendMsg
        {
            get;
            set;
        }


        /// <summary>
        /// Each accepted name is also copied into oldName, so the two fields stay equal after every
        /// change.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                if (value != name)
                {
                    name = value;
                    this.oldName = name;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// 类型
        /// </summary>
        public virtual string DisplayType
        {
            get { return this.GetType().Name; }
        }

        /// <summary>
        /// 当前值
        /// </summary>
        public string Value
        {
            get;
            set;
        }

        /// <summary>
        /// 是否修改
        /// 只要属性还会立刻改变，那么该属性就不用从数据源刷新
        /// </summary>
        public bool IsModified
        {

            get;
            set;
        }

        /// <summary>
        /// 有些属性设备驱动还会动态变化，数据如发生变化，需要立即刷新
        /// 但如果刷新了，就会重复刷新，会使ListViewItem发生闪烁
        /// 增加此成员，只要该属性不立即修改，可以减少刷新次数，减少闪烁
        /// </summary>
        public bool IsShownOnly
        {

            get;
            set;
        }

        /// <summary>
        /// Live count of EnumEntrysA. Unlike CurAddressNum, it raises no change notification when
        /// addresses are added or removed.
        /// </summary>
        public int CurAddressCount
        {
            get
            {
                if (EnumEntrysA == null)
                {
                    return 0;
                }
                else
                    return EnumEntrysA.Count;
            }
        }

        /// <summary>
        /// 关联关系集合(地址)
        /// </summary>
        private Dictionary<int, List<int>> associationDic = null;
        /// <summary>
        /// Maps an address id to the ids of addresses associated with it. InitAssociatedDic fills
        /// it, and a read before any assignment yields an empty dictionary rather than null.
        /// </summary>
        public Dictionary<int, List<int>> AssociationDic
        {
            get
            {
                if (associationDic == null)
                {
                    associationDic = new Dictionary<int, List<int>>();
                }
                return associationDic;
            }
            set
            {
                associationDic = value;
                OnPropertyChanged("AssociationDic");
            }
        }

        /// <summary>
        /// 选中标志
        /// </summary>
        public bool IsSelected
        {
            get { return this.isSelected; }
            set
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }

        public bool IsExpanded
        {
            get
            {
                return this.isExpanded;
            }
            set
            {
                if (value != this.IsExpanded)
                {
                    this.isExpanded = value;

                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        public string NodeID
        {
            get { return this.nodeID; }
        }

        public ITreeNode Parent
        {
            get;
            set;
        }

        private AlgorithmTabRoot deviceAlgorithmTabItems = null;
        /// <summary>
        /// The setter writes Owner on the new value, so null cannot be assigned. GetAddressDataSet,
        /// ConfirmToDelete, CommunicationTypeChanged and GetAddressStyle all read the first tab of
        /// this root.
        /// </summary>
        public override AlgorithmTabRoot AlgorithmItems        // 通信算法参数
        {
            get
            {
                return this.deviceAlgorithmTabItems;
            }
            set
            {
                deviceAlgorithmTabItems = value;
                deviceAlgorithmTabItems.Owner = this;
                OnPropertyChanged("AlgorithmItems");
            }
        }

        /// <summary>
        /// Addresses under this device. Each one's nNodeID is the id the SDK returned in
        /// AddAddress, and its Index is its position in this collection.
        /// </summary>
        private ObservableCollection<CommunicationAddress> EnumEntrys;                        // 地址集合枚举

        /// <summary>
        /// 属性窗口中的地址集合枚举
        /// </summary>
        public virtual ObservableCollection<CommunicationAddress> EnumEntrysA
        {
            // The getter never returns null: an empty collection is created on first read.
            get
            {
                if (EnumEntrys == null)
                {
                    EnumEntrys = new ObservableCollection<CommunicationAddress>() { };
                }
                return EnumEntrys;
            }
            set
            {
                if (EnumEntrys != value)
                {
                    EnumEntrys = value;
                    OnPropertyChanged("EnumEntrysA");
                }
            }
        }

        private ObservableCollection<CommunicationAddress> addressDeviceList;

        public ObservableCollection<CommunicationAddress> AddressDeviceList
        {
            get
            {
                if (addressDeviceList == null)
                {
                    addressDeviceList = new ObservableCollection<CommunicationAddress>()
                    { }; ;
                }
                return addressDeviceList;
            }
            set
            {
                if (addressDeviceList != value)
                {
                    addressDeviceList = value;
                    OnPropertyChanged("AddressDeviceList");
                }
            }
        }

        /// <summary>
        /// 从设备是PLC
        /// </summary>
        public bool IsPlcType
        {
            // True as soon as the device has at least one address.
            get { return EnumEntrysA.Count > 0 ? true : false; }
        }

        public string ModuleName { get; set; }
        
        public override string ToString()
        {
            return "CommDevice_" + index + "_" + Name + "_" + commType.ToString();
        }

        #region 实现界面操作命令

        /// <summary>
        /// 重连处理操作命令
        /// </summary>
        public ICommand ConnectCommand
        {
            get
            {
                if (this.connectCommand == null)
                    this.connectCommand = new DelegateCommand(this.ConnectCmdExecute);
                return this.connectCommand;
            }
            set { connectCommand = (DelegateCommand)value; }
        }

        /// <summary>
        /// 连接执行函数(执行完该函数后，设备连接即发生改变)
        /// </summary>
        public void ConnectCmdExecute()
        {

            // The UI toggle has already changed IsConnected when this runs, so the handler reads
            // the requested state from it. When that state differs from the last accepted one, it
            // sends "true" or "false" as the device-level ConnectState. On success the new state
            // becomes the baseline. On failure IsConnected is reset to the baseline and an error
            // box is shown. Example: baseline true, the user switches off, and the SDK returns
            // non-zero, so IsConnected goes back to true.
            lock (lockObj)
            {
                if (!IsSelected)
                    IsSelected = true;

                // 执行打开或关闭
                bool value = IsConnected;
                isClickCloseConnect = !value;//首先判别是队列连接/断开操作
                // Nothing is sent while no baseline exists yet, or when the toggle matches the
                // accepted state.
                if ((oldConnectedStatus != null) && (oldConnectedStatus.Value != value))
                {
                    // 下发连接状态
                    string strDisplayValue = value.ToString().ToLower();
                    int nRet = GatewaySdkManager.Instance.GW_SetModuleParam(nNodeID, "ConnectState", strDisplayValue, -1);
                    if (nRet == 0)
                    {
                        // 更新设备的连接状态
                        oldConnectedStatus = value;
                        return;
                    }

                    IsConnected = oldConnectedStatus.Value;

                    // After the revert, IsConnected holds the old state, so true here means the
                    // close request failed, and false means the open request failed.
                    string message = IsConnected ? "Lang_CloseCommDevFail" : "Lang_OpenCommDevFail";
                    DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_InfoTips"), message, MessageButtons.Normal, MessageIcons.Error);                                      
                    return;
                }
            }
        }

        public ICommand TriggerCommand
        {
            get
            {
                if (this.triggerCommand == null)
                    this.triggerCommand = new DelegateCommand(this.TriggerCmdExecute);
                return this.triggerCommand;
            }
        }
        /// <summary>
        ///  通讯触发执行函数
        /// </summary>
        public void TriggerCmdExecute()
        {
            // Only moves the trigger baseline to the current IsTriggerProcess value. No SDK call
            // is made.
            lock (lockObj)
            {
                bool value = IsTriggerProcess;
                if (oldTriggerStatus != null)
                {
                    if (oldTriggerStatus.Value != value)
                    {
                        // 更新设备的触发状态
                        oldTriggerStatus = value;
                    }

                }
            }
        }

        public ICommand PollingCommand
        {
            get
            {
                if (this.pollingCommand == null)
                    this.pollingCommand = new DelegateCommand(this.PollingCmdExecute);
                return this.pollingCommand;
            }
        }
        /// <summary>
        /// 通讯轮询执行函数
        /// </summary>
        public void PollingCmdExecute()
        {
            lock (lockObj)
            {
                if (IsShownOnly)
                    return;
                bool value = IsPolled;
                if ((oldPollingStatus != null) && (oldPollingStatus.Value != value))
                {
                }
            }
        }

        public ICommand AutoReconnectCommand
        {
            get
            {
                if (this.autoReconnectCommand == null)
                    this.autoReconnectCommand = new DelegateCommand(this.AutoReconnectCmdExecute);
                return this.autoReconnectCommand;
            }
        }

        public void AutoReconnectCmdExecute()
        {
            lock (lockObj)
            {
                bool value = IsAutoReconnect;
                if ((oldAutoReconnectStatus != null) && (oldAutoReconnectStatus.Value != value))
                {
                }
            }
        }

        public ICommand AddressDelCommand
        {
            get
            {
                if (this.addressDelCommand == null)
                    this.addressDelCommand = new DelegateCommand<object>(this.DeleteAddressCmdExecute);
                return this.addressDelCommand;
            }
        }

        /// <summary>
        /// Accepts either a grid cell (AddressControl) or a name entry (AddressNameControl), and
        /// asks for confirmation before deleting. For a grid cell, the address is removed from the
        /// SDK and the collections, then from the grid, and then from AddressList. A name entry
        /// only goes through RemoveAddress.
        /// </summary>
        public void DeleteAddressCmdExecute(object obj)
        {
            // 删除PLC的地址
            {
                if (obj == null)
                    return;
                // 删除前进行提示
                DialogResult result =
                  DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_queDelAddress"), MessageButtons.OkOrCancel, MessageIcons.Question);
                if (result != DialogResult.Ok)
                {
                    // 取消
                    return;
                }

                AddressControl addressCtr = obj as AddressControl;

                if (addressCtr != null)
                {
                    RemoveAddress(addressCtr.DataSource.AddressId.ToString());

                    DeleteAddressFromGrid(addressCtr.DataSource);

                    // The grid entry is matched by AddressId, because the control's DataSource is
                    // looked up in AddressList rather than assumed to be in it.
                    AddressInfo deleteInfo = this.addressDataSet.AddressList.Find(p => p.AddressId == addressCtr.DataSource.AddressId);
                    addressDataSet.AddressList.Remove(deleteInfo);
                }
                else
                {
                    AddressNameControl addressNameCtr = obj as AddressNameControl;
                    if (addressNameCtr != null)
                    {
                        RemoveAddress(addressNameCtr.AddressID.ToString());
                    }
                }
            }
        }

        public ICommand AddAddressCommand
        {
            get
            {
                if (this.addAddressCommand == null)
                    this.addAddressCommand = new DelegateCommand<object>(this.AddAddressCmdExecute);
                return this.addAddressCommand;
            }
        }

        /// <summary>
        /// Opens the add-address dialog with a fresh parameter tab loaded from the module's address
        /// XML template. When the command comes from a grid button, the start address is the
        /// button's Index plus the owner's AddressContent parsed as an integer. Example:
        /// AddressContent "100" and Index 3 give 103. Any other sender opens the dialog without a
        /// preset address.
        /// </summary>
        public void AddAddressCmdExecute(object obj)
        {
            if (obj == null)
                return;
            if (EnumEntrysA.Count >= MAX_ADDRESS_COUNT)
            {
                DorderixMessageBox.Show(AppLocalizationService.GetLang("最多添加") + " :" + MAX_ADDRESS_COUNT.ToString(),
                    MessageButtons.Normal, MessageIcons.Warning);
                return;
            }
            AddCommunicateAddress devAddress = new AddCommunicateAddress();

            // The template is looked for beside the executing assembly under Module\<ModuleName>,
            // then under GateWay\Module\<ModuleName>. If neither exists, no dialog opens.
            // AddressClickedCmdExecute uses CurrentPathHelper's path instead of the assembly
            // folder.
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Module\\" + ModuleName + "\\" + ModuleName + "AddressAlgorithmTab.xml";
            if (!File.Exists(path))
            {
                path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\GateWay\\Module\\" + ModuleName + "\\" + ModuleName + "AddressAlgorithmTab.xml";
                if (!File.Exists(path))
                {
                    return;
                }
            }
            devAddress.AddressName = "Address";
            devAddress.DeviceAddressAlgorithmTabItems = AlgorithmTabRoot.GetInstance(path);

            AddressButtonControl addressBtnCtr = obj as AddressButtonControl;
            if (addressBtnCtr != null)
            {
                // 禁用设置寄存器
                if (!addressBtnCtr.IsEnable)
                {
                    return;
                }
                devAddress.SoftElementAddress = addressBtnCtr.Index + int.Parse(addressBtnCtr.Owner.AddressContent);

                if (!devAddress.SetSoftElementAddress())
                {
                    DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_MaxRegisterOver"),
                    MessageButtons.Normal, MessageIcons.Error);
                    return;
                }
            }

            // The manager is handed the new tab before the dialog opens, so its handlers are
            // attached by the time the user edits values.
            CommunicationDeviceMgr.Instance.SetAddressEvent(devAddress.DeviceAddressAlgorithmTabItems);

            WindowManager.ShowDialog("AddCommunicationAddressDlg", devAddress);
        }

        public ICommand AddressClickedCommand
        {
            get
            {
                if (this.addressClickedCommand == null)
                    this.addressClickedCommand = new DelegateCommand<object>(this.AddressClickedCmdExecute);
                return this.addressClickedCommand;
            }
        }

        /// <summary>
        /// Opens the same dialog to edit an existing address. A fresh tab is loaded from the
        /// template and filled from the SDK with GetValue(device id, address id). The matching
        /// CommunicationAddress's AlgorithmItems is then pointed at that tab. After the modal
        /// dialog closes, SoftElementNum is copied back from the tab.
        /// </summary>
        public void AddressClickedCmdExecute(object obj)
        {
            if (obj == null)
                return;

            int tempId = -1;
            AddCommunicateAddress devAddress = new AddCommunicateAddress();

            string stdModuleName = ModuleName;
            string stdModulePath = CurrentPathHelper.Instance.GetCurrentPath() + "\\Module\\" + stdModuleName + "\\" + stdModuleName + "AddressAlgorithmTab.xml";
            if (!File.Exists(stdModulePath))
            {
                stdModulePath = CurrentPathHelper.Instance.GetCurrentPath() + "\\GateWay\\Module\\" + stdModuleName + "\\" + stdModuleName + "AddressAlgorithmTab.xml";
                if (!File.Exists(stdModulePath))
                {
                    return;
                }
            }
            devAddress.DeviceAddressAlgorithmTabItems = AlgorithmTabRoot.GetInstance(stdModulePath);


            if (obj is AddressControl)
            {
                AddressControl addressCtr = obj as AddressControl;
                tempId = addressCtr.DataSource.AddressId;

                devAddress.GetValue(nNodeID, addressCtr.DataSource.AddressId);
                // Only the grid path records addressOldInfo. ModifyAddressInfo later passes it to
                // the data set as the entry to replace, so after a name-entry click it still holds
                // whatever the last grid click stored.
                addressOldInfo = addressCtr.DataSource;
                devAddress.AddressID = addressCtr.DataSource.AddressId;
            }
            else
            {
                AddressNameControl addressNameCtr = obj as AddressNameControl;
                if (addressNameCtr != null)
                {
                    // The dialog edits an address of the current device, so the device is selected
                    // first (a name is clicked in the tree, where the address may be selected).
                    CommunicationDeviceMgr.Instance.CurCommDeviceA = this;
                    IsSelected = true;
                    tempId = addressNameCtr.AddressID;
                    devAddress.GetValue(nNodeID, addressNameCtr.AddressID);
                    devAddress.AddressID = addressNameCtr.AddressID;
                }
            }

            // A sender that is neither control, or that carries a negative id, opens nothing.
            if (tempId < 0)
            {
                return;
            }

            var tempaddr = EnumEntrysA.FirstOrDefault(p => p.nNodeID == tempId);

            devAddress.DeviceAddressAlgorithmTabItems.Owner = tempaddr;
            tempaddr.AlgorithmItems = devAddress.DeviceAddressAlgorithmTabItems;

            devAddress.IsAdd = false;  //判断产寄存器窗口是新添加寄存器，还是右键修改已经创建的寄存器
            devAddress.AddressName = tempaddr.Name;
            // The start address and element count are captured from the tab before the modal
            // dialog can change them.
            devAddress.oldAddressP = devAddress.GetSoftElementAddress();
            devAddress.oldAddressNum = devAddress.GetSoftElementNum();

            // Hooks the polling and association handlers onto the dialog's tab and fills the
            // association list before the user sees it.
            RecoverAssociatedAdr(tempId, devAddress.DeviceAddressAlgorithmTabItems);
            WindowManager.ShowDialog("AddCommunicationAddressDlg", devAddress);

            // Runs only after the modal dialog has closed, so it picks up whatever count the tab
            // holds at that point.
            tempaddr.SoftElementNum = devAddress.GetSoftElementNum();
        }

        public ICommand AddressHistoryDataCommand
        {
            get
            {
                if (this.addressHistoryDataCommand == null)
                    this.addressHistoryDataCommand = new DelegateCommand<object>(this.AddressHistoryDataCmdExecute);
                return this.addressHistoryDataCommand;
            }
        }
        /// <summary>
        /// Takes a grid cell or a boxed int address id. It looks up the address and shows its
        /// receive-record dialog in the manager's current hex or text mode.
        /// </summary>
        private void AddressHistoryDataCmdExecute(object obj)
        {
            if (obj == null)
                return;
            int tempID = -1;
            AddressControl  addressCtr = obj as AddressControl ;
            if (addressCtr != null)
            {
                tempID = addressCtr.DataSource.AddressId;
            }
            else if (obj is int) // 从列表点击调用历史记录
            {
                tempID = (int)obj;
            }

            if (tempID < 0)
            {
                return;
            }

            CommunicationAddress communicationAddress = EnumEntrysA.FirstOrDefault(p => p.nNodeID == tempID);

            AddressRecvRecord selRecvRecordVM = new AddressRecvRecord(communicationAddress);
            selRecvRecordVM.IsHexShow = CommunicationDeviceMgr.Instance.IsHexShow;
            WindowManager.ShowDialog("AddressRecvRecordDlg", selRecvRecordVM);
        }

        /// <summary>
        /// 清空设备命令
        /// </summary>
        public ICommand ClearAllCommand
        {
            get
            {
                if (this.clearAllCommand == null)
                    this.clearAllCommand = new DelegateCommand(this.ClearCmdExecute);
                return this.clearAllCommand;
            }
        }

        /// <summary>
        /// 清空设备执行函数
        /// </summary>
        /// 
        public void ClearCmdExecute()
        {
            // Only a Yes answer clears. The ids are copied first because RemoveAddress takes
            // entries out of EnumEntrysA, and removing while indexing that same collection would
            // skip entries. Afterwards the whole grid data set is cleared.
            if (DialogResult.Yes == DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_ClearAllAddress"), MessageButtons.YesOrNo, MessageIcons.Question))
            {
                List<string> deleteID = new List<string>();
                for (int i = 0; i < this.EnumEntrysA.Count; i++)
                {
                    deleteID.Add(EnumEntrysA[i].nNodeID.ToString());
                }
                for (int i = 0; i < deleteID.Count; i++)
                {
                    RemoveAddress(deleteID[i]);
                }

                addressDataSet.ClearAll();
            }
        }

        /// <summary>
        /// 发送命令
        /// </summary>
        public ICommand SendTestCommand
        {
            get
            {
                if (this.sendTestCommand == null)
                    this.sendTestCommand = new DelegateCommand(this.SendTestCmdExecute);
                return this.sendTestCommand;
            }
        }
       
        public void SendTestCmdExecute()
        {
            SendDataAddress.Instance.Show(this);
        }

        /// <summary>
        /// 手动数据同步命令
        /// </summary>
        public ICommand DataSynCommand
        {
            get
            {
                if (this.dataSynCommand == null)
                    this.dataSynCommand = new DelegateCommand(this.DataSynCmdExecute);
                return this.dataSynCommand;
            }
        }

        /// <summary>
        /// 手动同步数据执行函数
        /// </summary>
        /// 
        public void DataSynCmdExecute()
        {
            // Needs an open connection. For each address, PollEnable is read from the SDK, and
            // only when that read succeeds and the value is not "true" is a read issued. The
            // buffer is twice the element count, for example SoftElementNum 27 gives 54 bytes, and
            // an unset count gives 512. A successful read is converted to a readable string, and a
            // non-empty string is pushed into the address with UpdataAddressInfo.
            if (!IsConnected)
            {
                DorderixMessageBox.Show("Lang_InfoTips", "Lang_OpenCommDev", MessageButtons.Normal, MessageIcons.Error);
                return;
            }
            for(int i = 0;i < EnumEntrysA.Count; i++)
            {
                string tmpPollVal = "";
                int nRet = GatewaySdkManager.Instance.GW_GetModuleParam(nNodeID, "PollEnable", ref tmpPollVal, EnumEntrysA[i].nNodeID);//轮训=true的地址禁用主动同步方式
                if (nRet == 0 && tmpPollVal.ToLower() != "true")
                {
                    int len = EnumEntrysA[i].SoftElementNum > 0 ? EnumEntrysA[i].SoftElementNum : 256;//未读到软元件数量返回寄存器默认值256
                    //因为PLC XML读到数据64-88 读到的解析出来为64 65 66....,但是Modbus读出来是字节，通过modbus06读出27个字节64 00 65 00 66 00……所以数组*2保证mod06可以读完100多个寄存器
                    byte[] szBuff = new byte[2 * len];

                    //读这个地址的数据
                    nRet = GatewaySdkManager.Instance.GW_ReadData((uint)nNodeID, (uint)EnumEntrysA[i].nNodeID, 2 * len, ref szBuff);
                    if (nRet == 0)
                    {
                        // 读取报文，并转成字符串显示
                        string curMsg = CommonTool.ByteToCanReadStr(szBuff.ToArray(), szBuff.Length);
                        LogHelper.objLog.Info("DeviceID:" + nNodeID + "  AddressID:" + i +"  获取读写数据成功:" + curMsg);
                        if (!string.IsNullOrEmpty(curMsg))
                        {
                            EnumEntrysA[i].UpdataAddressInfo(curMsg, true);
                        }
                    }
                }

            }
        }

        #endregion

        /// <summary>
        /// 截取上限形成循环
        /// </summary>
        public void CutOffRecv()
        {
            // Drops the oldest message each pass (index 0, since removal shifts the list) until
            // RecvLen is no more than RECV_MAX. Example: RecvLen exceeds the cap by 10 and the two
            // oldest messages hold 8 and 6 bytes, so both are removed. ShowRecvMsg calls it while
            // holding the manager lock.
            int index = 0;
            while (RecvLen > CommunicationDeviceMgr.RECV_MAX)
            {
                RecvLen = RecvLen - ChszRecvRecord[index].Count;
                ChszRecvRecord.RemoveAt(index);
                ChszRecvTime.RemoveAt(index);
            }
        }

        /// <summary>
        /// 将接收到的数据显示到界面上
        /// </summary>
        /// <param name="curBytes">接收数据内容</param>
        public void ShowRecvMsg(byte[] curBytes)
        {
            // Null or empty input is ignored. The bytes are copied into a new list, so later
            // changes to the caller's array do not reach the history.
            if (curBytes == null || curBytes.Length == 0)
            {
                return;
            }
            if (ChszRecvRecord == null)
            {
                ChszRecvRecord = new List<List<byte>>();     // 用于储存历史报文的List
            }
            List<byte> curList = new List<byte>();
            // 获取List和数据量
            curList = curBytes.ToList();

            // 加锁
            lock (CommunicationDeviceMgr.lockObj)
            {
                // 记录时间点
                var curTime = DateTime.Now.ToString("yyyy-MM-dd  HH:mm:ss\\:fff");
                // The timestamp is taken inside the manager lock, so time order matches list
                // order. Its format is date, two spaces, then time with milliseconds after a
                // colon.
                if (ChszRecvTime == null)
                {
                    ChszRecvTime = new List<string>();
                }

                // The history holds at most 200 messages: the oldest is dropped before a new one
                // is added, and its bytes are subtracted from RecvLen.
                if (ChszRecvRecord.Count >= 200)
                {
                    RecvLen = RecvLen - ChszRecvRecord[0].Count;
                    ChszRecvRecord.RemoveAt(0);
                    ChszRecvTime.RemoveAt(0);
                    isUpdata = false;
                }
                ChszRecvRecord.Add(curList);
                // A timestamp is added only while the time list is shorter than the record list,
                // which keeps exactly one time per message.
                if (ChszRecvTime.Count < ChszRecvRecord.Count)
                {
                    ChszRecvTime.Add(curTime);
                }

                RecvLen += curList.Count;
                // A byte total over RECV_MAX also trims from the front, and it likewise forces a
                // full rebuild.
                if (RecvLen > CommunicationDeviceMgr.RECV_MAX)
                {
                    CutOffRecv();
                    isUpdata = false;
                }
            }

            // 虚拟机不显示
            if (CommunicationDeviceMgr.IsVM && CommunicationDeviceMgr.IsShowMsg == false)
            {
                return;
            }

            // 更新显示内容
            if (isUpdata)
            {
                UpdateShowText();
            }
            else
            {
                ShowTypeChanged(CommunicationDeviceMgr.Instance.IsHexShow);
            }
        }

        /// <summary>
        /// Renders only the messages not yet shown, unless a trim has made incremental text
        /// invalid, in which case ShowTypeChanged rebuilds everything. Each message is appended as
        /// "#n [time] " followed by its bytes, in hex with spaces or as text, and a newline.
        /// </summary>
        public void UpdateShowText()
        {
            // 添加历史记录
            if (!isUpdata)
            {
                ShowTypeChanged(CommunicationDeviceMgr.Instance.IsHexShow);
            }
            else
            {
                lock (CommunicationDeviceMgr.lockObj)
                {
                    // 不再主动进行报文清理通过.net的机制清空内存即可
                    // data count 
                    if (this.ChszRecvRecord == null)
                    {
                        return;
                    }

                    if (CommunicationDeviceMgr.Instance.IsHexShow)
                    {
                        // Example: updataIndex 5 and seven stored messages append "#6" and "#7".
                        // Every += assigns RecvMsgRecord, which raises a change notification for
                        // each piece.
                        for (int i = updataIndex; i < ChszRecvRecord.Count; i++)
                        {
                            // 获取报文信息
                            this.RecvMsgRecordLen = ChszRecvRecord[i].Count;
                            this.RecvMsgRecord += "#" + (i + 1).ToString() + " [" + ChszRecvTime[i] + "] ";
                            this.RecvMsgRecord += CommonTool.ByteToHexStr(ChszRecvRecord[i].ToArray(), this.RecvMsgRecordLen, " ", true);
                            this.RecvMsgRecord += Environment.NewLine;
                        }
                    }
                    else
                    {
                        for (int i = updataIndex; i < ChszRecvRecord.Count; i++)
                        {
                            // 获取报文信息
                            this.RecvMsgRecordLen = ChszRecvRecord[i].Count;
                            this.RecvMsgRecord += "#" + (i + 1).ToString() + " [" + ChszRecvTime[i] + "] ";
                            this.RecvMsgRecord += CommonTool.ByteToStr(ChszRecvRecord[i].ToArray(), this.RecvMsgRecordLen);
                            this.RecvMsgRecord += Environment.NewLine;
                        }
                    }

                    // Recording the count marks every stored message as shown, so the next call
                    // starts after it.
                    updataIndex = ChszRecvRecord.Count;

                }
            }

        }

        /// <summary>
        /// 显示格式改变
        /// </summary>
        /// <param name="isHexShow"></param>
        public void ShowTypeChanged(bool isHexShow)
        {
            // Rebuilds the whole text from message 0 in the requested format. It runs when the
            // display mode changes or after trimming has shifted the numbering. An empty history
            // leaves RecvMsgRecord, updataIndex and isUpdata unchanged.
            lock (CommunicationDeviceMgr.lockObj)
            {
                // 不再主动进行报文清理通过.net的机制清空内存即可
                // data count 
                if (this.ChszRecvRecord == null)
                {
                    return;
                }

                string showText = string.Empty;
                if (isHexShow)
                {
                    for (int i = 0; i < ChszRecvRecord.Count; i++)
                    {
                        // 获取报文信息
                        this.RecvMsgRecordLen = ChszRecvRecord[i].Count;
                        showText += "#" + (i + 1).ToString() + " [" + ChszRecvTime[i] + "] ";
                        showText += CommonTool.ByteToHexStr(ChszRecvRecord[i].ToArray(), this.RecvMsgRecordLen, " ", true);
                        showText += Environment.NewLine;
                    }
                }
                else
                {
                    for (int i = 0; i < ChszRecvRecord.Count; i++)
                    {
                        // 获取报文信息
                        this.RecvMsgRecordLen = ChszRecvRecord[i].Count;
                        showText += "#" + (i + 1).ToString() + " [" + ChszRecvTime[i] + "] ";
                        showText += CommonTool.ByteToStr(ChszRecvRecord[i].ToArray(), this.RecvMsgRecordLen);
                        showText += Environment.NewLine;
                    }
                }

                if (string.IsNullOrEmpty(showText))
                {
                    return;
                }

                // The text is assigned once, after the full build, so only one change notification
                // fires.
                this.RecvMsgRecord = showText;
                updataIndex = ChszRecvRecord.Count;
                isUpdata = true;
            }
        }

        /// <summary>
        /// 增加软元件寄存器到设备
        /// </summary>
        /// <param name="communicationAddress">设备</param>
        /// <param name="softNum">软元件占用数</param>
        /// <param name="softAddress">起始硬件地址</param>
        /// <returns></returns>
        public virtual int AddAddress(CommunicationAddress communicationAddress, int softNum, int softAddress)
        {
            // Registers the address with the SDK by name. On success it adds the address to
            // EnumEntrysA and AddressParams, links it to this device, records associations, and
            // places it in the grid. Returns -1 only when the grid rejects the address, after
            // removing it again. An SDK refusal shows the error text for nRet, and an exception is
            // logged; both still return 0.
            try
            {
                int addressNodeID = 0;
                int nRet = GatewaySdkManager.Instance.GW_AddModuleAddress((uint)nNodeID, communicationAddress.Name, ref addressNodeID);//实际底层SDK返回结果
                if (nRet == 0)// 添加模块本身地址接口返回成功
                {
                    communicationAddress.nNodeID = addressNodeID;
                    // The SDK-assigned id becomes the address's nNodeID, and it is the key used by
                    // every later lookup, removal and parameter call for this address.
                    EnumEntrysA.Add(communicationAddress);
                    CurAddressNum = EnumEntrysA.Count;

                    // 添加地址到绑定曲线集合
                    AddressObject addressObject = new AddressObject();
                    addressObject.NameA = communicationAddress.DisplayName;
                    addressObject.CurrentMsgA = "";
                    addressObject.nNodeID = communicationAddress.nNodeID;
                    addressObject.IndexA = AddressParams.Count + 1;
                    AddressParams.Add(addressObject);
                    //继续添加编号，这样在别的设备丁不会有冲突

                    communicationAddress.Parent = this;
                    communicationAddress.nParentNodeID = nNodeID;
                    // Index is the address's position in EnumEntrysA, which is the last slot right
                    // after the add.
                    communicationAddress.Index = EnumEntrysA.Count - 1;
                    CommunicationDeviceMgr.Instance.UpdateEventBindAddress(nNodeID, communicationAddress.nNodeID, null, CommDeviceOperate.AddAddress);

                    this.IsExpanded = true;
                    // Writing the field directly selects the device without raising an IsSelected
                    // notification.
                    this.isSelected = true;

                    communicationAddress.AlgorithmItems.InitItemsValueUnit();//将XML中unite标签值解析出来，显示在Value+属性上:L,Word4096  方便后续显示

                    //更新寄存器关联关系
                    CommunicationDeviceMgr.Instance.UpdateAssociationDic(0, 0, addressNodeID, CommunicationDeviceMgr.AssociateDicType.AddAdr);
                    string strAssociatedAdr = "";
                    nRet = GatewaySdkManager.Instance.GW_GetModuleParam(nNodeID, "AssociatedAddress", ref strAssociatedAdr, addressNodeID);
                    int nAssociatedAdr = -1;
                    // An association is registered only when the SDK value parses to a positive
                    // id. 0 and unparsable text mean there is no association.
                    if (int.TryParse(strAssociatedAdr, out nAssociatedAdr) && nAssociatedAdr > 0)
                    {
                        //更新寄存器绑定
                        CommunicationDeviceMgr.Instance.UpdateAssociationDic(nAssociatedAdr, 0, addressNodeID, CommunicationDeviceMgr.AssociateDicType.AssociateChange);
                    }

                    string strPollEnables = "";
                    nRet = GatewaySdkManager.Instance.GW_GetModuleParam(nNodeID, "PollEnable", ref strPollEnables, addressNodeID);
                    // Grid placement happens only when the PollEnable read succeeds. Otherwise the
                    // address stays registered but has no grid cell.
                    if (nRet == 0)
                    {
                        communicationAddress.SoftElementNum = softNum;//于添加时最先赋值软元件数量
                        //添加为寄存器，添加到界面显示出来
                        AddressInfo addressInfo = new AddressInfo() { AddressNum = softNum, AddressName = communicationAddress.DisplayName, AddressToolTips = communicationAddress.DisplayName, AddressId = addressNodeID, AddressType = GetAddressColor(addressNodeID) };
                        //网格也添加
                        int nRet1 = AddAddressToGrid(addressInfo, softAddress);
                        if (nRet1 != 0)
                        {
                            //删除通信识别到的新地址 
                            RemoveAddress(addressNodeID.ToString());
                            if (nRet1 == (int)GridErrorType.GridConflict)
                            {
                                DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_AddressConflict"), MessageButtons.Normal, MessageIcons.Error);
                            }
                            else if (nRet1 == (int)GridErrorType.GridOverFlow)
                            {
                                DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_AddressError"), MessageButtons.Normal, MessageIcons.Error);
                            }

                            return -1;
                        }
                    }                    
                }
                else
                {
                    DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_AddAddressFailed") + @",ErrorCode:" + ErrorCodeInfo.GetErrorInfo(nRet), MessageButtons.Normal, MessageIcons.Error);

                }
            }
            catch (Exception e)
            {
                LogHelper.objLog.Error("添加模块失败,异常信息:" + e.ToString());
            }
            return 0;
        }

        /// <summary>
        /// 增加寄存器到Grid显示
        /// </summary>
        /// <param name="addressInfo">寄存器信息</param>
        /// <param name="registerAddress">寄存器</param>
        /// <returns></returns>
        public int AddAddressToGrid(AddressInfo addressInfo, int registerAddress)
        {
            // Computes the grid position from the register address and HeadAddress. The entry is
            // added to AddressList before the data set is asked, and removed again if the data set
            // refuses it.
            if (addressDataSet.AddressList == null)
            {
                addressDataSet.AddressList = new List<AddressInfo>();
            }
            if (this.addressDataSet != null)
            {
                // 若地址显示类型为LIST样式，不再需要地址高度
                int headAddress = (style == AddressStyle.LIST_STYLE) ? 0 : addressDataSet.HeadAddress;

                // The info is added to AddressList before the grid has accepted it, and removed
                // again if the grid rejects it. The return
                // value is 0 on success, 1 on a conflict and 2 on an invalid or overflowing
                // position; AddAddress shows a message for 1 and for 2.
                addressInfo.RegisterAddress = registerAddress;
                // Example in grid style with head 100, register 123 and 15 elements: index 3, row
                // 2, row span (3 + 15 + 9) / 10 = 2, so the entry covers cells 3 to 17, which runs
                // into the next row.
                addressInfo.AddressIndex = (registerAddress - headAddress) % 10;
                addressInfo.AddressRow = (registerAddress - headAddress) / 10;

                addressInfo.AddressRowSpan = (addressInfo.AddressIndex + addressInfo.AddressNum + 9) / 10;

                addressDataSet.AddressList.Add(addressInfo);
                int nGridRet = this.addressDataSet.AddAddressInfo(addressInfo);
                if (nGridRet != 0)
                {
                    addressDataSet.AddressList.Remove(addressInfo);
                }
                return nGridRet;
            }
            else
                return (int)GridErrorType.GridOverFlow;
        }

        /// <summary>
        /// 从网格中删除一个软元件
        /// </summary>
        /// <param name="addressInfo">软元件</param>
        public void DeleteAddressFromGrid(AddressInfo addressInfo)
        {
            // Does nothing when no grid data set exists.
            if (this.addressDataSet != null)
            {
                this.addressDataSet.DeleteAddress(addressInfo);
            }
        }

        /// <summary>
        /// 修改软元件寄存器信息
        /// </summary>
        /// <param name="addressId">寄存器ID</param>
        /// <param name="softElementNum">软元件占用数</param>
        /// <param name="softAddress">软元件起始硬件地址</param>
        /// <param name="oldsoftElementNum">软元件原始占用数</param>
        /// <param name="oldsoftAddress">软元件原始起始地址</param>
        /// <param name="isChangePosition">信息窗口是否改变位置，从信息窗口改变则不变，从探测窗口改变则传入，默认为改变位置</param>
        public bool ModifyAddressInfo(int addressId, int softElementNum, int softAddress, int oldsoftElementNum, int oldsoftAddress, bool isChangePosition = true)
        {
            // Builds the replacement grid entry with the same row/column arithmetic as
            // AddAddressToGrid and checks it with CheckGridVisible. On success it updates
            // SoftElementNum and swaps addressOldInfo for the new entry in the data set. The id
            // must belong to an address in EnumEntrysA, since addr is dereferenced.
            var addr = this.EnumEntrysA.FirstOrDefault(p => p.nNodeID == addressId);

            AddressInfo addressInfo = new AddressInfo() { AddressNum = softElementNum, AddressName = addr.DisplayName, AddressToolTips = addr.DisplayName, AddressId = addressId, AddressType = GetAddressColor(addressId), RegisterAddress = softAddress };
            // 若地址显示类型为LIST样式，不再需要地址高度
            int headAddress = (style == AddressStyle.LIST_STYLE) ? 0 : this.addressDataSet.HeadAddress;
            addressInfo.AddressIndex = (softAddress - headAddress) % 10;
            addressInfo.AddressRow = (softAddress - headAddress) / 10;
            addressInfo.AddressRowSpan = (addressInfo.AddressIndex + addressInfo.AddressNum + 9) / 10;

            int nRet = CheckGridVisible(addressInfo, softElementNum, softAddress);
            if (nRet != 0)
            {
                if (nRet == (int)GridErrorType.GridOverFlow)
                {
                    DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_AddressError"), MessageButtons.Normal, MessageIcons.Error);
                }
                else if (nRet == (int)GridErrorType.GridConflict)
                {
                    DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_AddressConflict"), MessageButtons.Normal, MessageIcons.Error);
                }

                // When the old values are usable (count above 0, address 0 or more), both the
                // SoftElement and the Register forms of the count and the start address are
                // written back to the SDK, so the device keeps its previous layout.
                if (oldsoftElementNum > 0 && oldsoftAddress >= 0)
                {
                    // 恢复原始配置
                    nRet = GatewaySdkManager.Instance.GW_SetModuleParam(nNodeID, "SoftElementNum", oldsoftElementNum.ToString(), addressId);
                    nRet = GatewaySdkManager.Instance.GW_SetModuleParam(nNodeID, "RegisterNum", oldsoftElementNum.ToString(), addressId);

                    nRet = GatewaySdkManager.Instance.GW_SetModuleParam(nNodeID, "SoftElementAddress", oldsoftAddress.ToString(), addressId);
                    nRet = GatewaySdkManager.Instance.GW_SetModuleParam(nNodeID, "RegisterAddress", oldsoftAddress.ToString(), addressId);
                }

                return false;
            }

            addr.SoftElementNum = softElementNum;
            this.addressDataSet.ModifyAddressInfo(addressOldInfo, addressInfo);

            return true;
        }

        /// <summary>
        /// Returns the display type for an address. PollEnable "true" gives ADDRESS_SUCCESS.
        /// Otherwise a parsable AssociatedAddress above 0 gives ADDRESS_REQUEST, and 0 or a
        /// negative value gives ADDRESS_RECEIVE. A failed read leaves the value empty, so it is not
        /// "true", the parse fails, and the result is ADDRESS_SUCCESS.
        /// </summary>
        public int GetAddressColor(int addressId)
        {
            int nRet = (int)AddressDoneType.ADDRESS_SUCCESS;

            string value = "";
            int ret = GatewaySdkManager.Instance.GW_GetModuleParam(nNodeID, "PollEnable", ref value, addressId);

            if (value.ToLower() != "true")
            {

                string associatedAdr = "";
                ret = GatewaySdkManager.Instance.GW_GetModuleParam(nNodeID, "AssociatedAddress", ref associatedAdr, addressId);
                int nAssociatedAdr = -1;
                if (int.TryParse(associatedAdr, out nAssociatedAdr))
                {
                    if (nAssociatedAdr > 0)
                    {
                        return (int)AddressDoneType.ADDRESS_REQUEST;
                    }

                    return (int)AddressDoneType.ADDRESS_RECEIVE;
                }


            }
            return nRet;
        }

        /// <summary>
        /// 检查已经配置的硬件元件
        /// </summary>
        /// <param name="addressName">软元件名字</param>
        /// <returns></returns>
        public virtual bool CheckAddressName(string addressName)
        {
            // Returns false when any existing address already has the name, using case-sensitive
            // ordinal comparison, and true when the name is free.
            foreach (CommunicationAddress item in EnumEntrysA)
            {
               if(addressName == item.Name)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 检查寄存器是否能添加到网格
        /// </summary>
        /// <param name="info">寄存器信息</param>
        /// <param name="softNum">软元件占用数</param>
        /// <param name="softAddress">起始硬件地址</param>
        /// <returns></returns>
        public int CheckGridVisible(AddressInfo info, int softNum, int softAddress)
        {
            // 若地址显示类型为LIST样式，不需要地址检查
            if (style == AddressStyle.LIST_STYLE)
                return 0;

            // Any negative count or address, a missing data set, or an address below HeadAddress
            // counts as overflow. Example: head 100 and address 95 give GridOverFlow. Otherwise it
            // sets the entry's index and row and lets the data set judge conflicts and range. In
            // list style every position is accepted.
            if (this.addressDataSet != null && softNum >= 0 && softAddress >= 0)
            {
                if (softAddress < this.addressDataSet.HeadAddress)
                    return (int)GridErrorType.GridOverFlow;

                int headAddress = this.addressDataSet.HeadAddress;
                info.AddressIndex = (softAddress - headAddress) % 10;
                info.AddressRow = (softAddress - headAddress) / 10;

                return this.addressDataSet.CheckGridVisible(info);
            }
            else
                return (int)GridErrorType.GridOverFlow;
        }

        /// <summary>
        /// 删除设备的地址
        /// </summary>
        /// <param name="addressID">软元件ID</param>
        /// <returns></returns>
        public virtual int RemoveAddress(string addressID)
        {
            // Removes an address locally and then in the SDK, putting the local objects back if
            // the SDK delete fails. Returns 0 on success, and -1 when the id is unknown or the SDK
            // refuses. The lookup compares NodeID with the given string.
            CommunicationAddress objAddress = EnumEntrysA.FirstOrDefault(p => p.NodeID == addressID);
            if (objAddress == null)
                return -1;

            EnumEntrysA.Remove(objAddress);
            CurAddressNum = EnumEntrysA.Count;
            //删除对应曲线
            AddressObject addressObject = AddressParams.FirstOrDefault(p => p.nNodeID == objAddress.nNodeID);
            if (addressObject != null)
            {
                AddressParams.Remove(addressObject);
                // Renumbering keeps IndexA consecutive from 1 after a removal, for example 1, 2, 3
                // minus the second becomes 1, 2.
                for (int i = 0; i < AddressParams.Count; i++)
                {
                    AddressParams[i].IndexA = i + 1;
                }
            }

            // 自动查询寄存器是否是轮詢並且是否是绑定关系，是则处理
            string strHandle = "";
            // PollEnable and AssociatedAddress are read before the delete is sent, because the
            // association update after a successful delete needs both values. int.Parse throws if
            // addressID is not numeric.
            int nRet = GatewaySdkManager.Instance.GW_GetModuleParam(nNodeID, "PollEnable", ref strHandle, int.Parse(addressID));
            string strAssociate = "";
            nRet = GatewaySdkManager.Instance.GW_GetModuleParam(nNodeID, "AssociatedAddress", ref strAssociate, int.Parse(addressID));
            int nAssociate = -1;

            // 下发删除操作
            int nDeleteRet = GatewaySdkManager.Instance.GW_DeleteModuleAddress((uint)nNodeID, uint.Parse(addressID));
            // On failure the address and its curve are appended back at the end rather than at
            // their old positions, so the order can change.
            if (nDeleteRet != 0)
            {
                // 恢复对象
                EnumEntrysA.Add(objAddress);
                CurAddressNum = EnumEntrysA.Count;
                if (addressObject != null)
                {
                    AddressParams.Add(addressObject);
                    for (int i = 0; i < AddressParams.Count; i++)
                    {
                        AddressParams[i].IndexA = i + 1;
                    }
                }
                objAddress.Parent = this;
                return -1;
            }


            // 自动删除过程中寄存器轮询与绑定关系下发无需等待成功与否与删除过程保持一致暂时去除等待过程
            int nPollOpen = (strHandle.ToLower() == "true") ? 1 : 0;
            // The poll flag is passed as 1 or 0. The association dictionary is updated only when
            // the AssociatedAddress read succeeded and parsed.
            if (nRet == 0 && int.TryParse(strAssociate, out nAssociate))
            {
                // 更新寄存器关联关系
                CommunicationDeviceMgr.Instance.UpdateAssociationDic(nPollOpen, nAssociate, int.Parse(addressID), CommunicationDeviceMgr.AssociateDicType.DeleteAdr);

            }
            CommunicationDeviceMgr.Instance.UpdateEventBindAddress(nNodeID, objAddress.nNodeID, null, CommDeviceOperate.DeleteAddress);
            // Parent must be a CommunicationDevice here, because it is cast for its DisplayName.
            CommunicationDeviceMgr.Instance.UpdataHeartBind(objAddress.DisplayName, true, null, (objAddress.Parent as CommunicationDevice).DisplayName, false);
            // 将属性查询到的绑定清零
            UpdataAssociatedAddress(true, objAddress.nNodeID);

            // Index is renumbered to match positions, for example 0, 1, 2 minus the middle entry
            // becomes 0, 1.
            for (int i = 0; i < EnumEntrysA.Count; i++)
            {
                EnumEntrysA[i].Index = i;
            }
            
            return 0;
        }

        /// <summary>
        /// 获取当前寄存器参数
        /// </summary>
        /// <returns></returns>
        public AddressDataSetBase GetAddressDataSet()
        {

            // Looks in the "Tab_PLCAddress" category of the first tab for the first item that is
            // an AddressDataSet or an AddressDataSetA, and returns null if there is none.
            // AlgorithmItems must be assigned.
            Category tabas = (AlgorithmItems.TabsA?[0] as Tab).CategorysA?.FirstOrDefault(x => ((Category)x).NameA == "Tab_PLCAddress") as Category;
            if (tabas == null)
                return null;
            AddressDataSetBase resultParamsets = null;
            foreach (object p in tabas.ItemsA)
            {
                NameValueItem item = p as NameValueItem;
                if (item == null)
                    continue;
                if (item is AddressDataSet)
                {
                    resultParamsets = p as AddressDataSet;
                    break;
                }
                else if (item is AddressDataSetA)
                {
                    resultParamsets = p as AddressDataSetA;
                    break;
                }
            }
            return resultParamsets;
        }

        /// <summary>
        /// 头部地址改变
        /// </summary>
        /// <param name="value"></param>
        internal void HeadAddressChanged(int value, int oldValue)
        {
            // reduce is true when the new head lies above the current one, which moves the range
            // start up. When the data set reports addresses that would fall outside, the user must
            // confirm. A refusal rolls the parameter back, and the head is left unchanged.
            // Otherwise those addresses are removed from the SDK and then from the grid in one
            // batch before the new head is applied.
            if (this.addressDataSet == null)
                return;

            bool reduce = value > this.addressDataSet.HeadAddress;

            List<int> deleteID = new List<int>();
            if (this.addressDataSet.CheckHeadChangedID(value, reduce, ref deleteID))
            {
                if (!ConfirmToDelete(true, oldValue))
                    return;

                foreach (int id in deleteID)
                {
                    RemoveAddress(id.ToString());
                }

                this.addressDataSet.DeleteInfoBatch(deleteID);
            }

            this.addressDataSet.HeadAddressChanged(value);
        }

        /// <summary>
        /// 寄存器点数的改变
        /// </summary>
        /// <param name="value"></param>
        internal void RegisterNumChanged(int value, int oldValue)
        {
            if (this.addressDataSet == null)
                return;

            // Only a smaller register count can push addresses out of range, so a larger one skips
            // the check and is applied directly.
            if (value < this.addressDataSet.RegisterNum)
            {
                //增加了删除范围的检查，既一个地址不能超出占用的范围
                List<int> deleteID = new List<int>();
                if (this.addressDataSet.addressGrid.CheckRegisterChangedID(value, ref deleteID))
                {
                    if (!ConfirmToDelete(false, oldValue))
                        return;

                    foreach (int id in deleteID)
                    {
                        RemoveAddress(id.ToString());
                    }

                    this.addressDataSet.DeleteInfoBatch(deleteID);
                }
            }

            this.addressDataSet.RegisterNumChanged(value);
        }

        /// <summary>
        /// Returns true on Yes. On any other answer it writes oldValue back to the device-level
        /// HeadAddress or RegisterNum in the SDK and to the Integer item in the UI, then returns
        /// false so the caller stops.
        /// </summary>
        private bool ConfirmToDelete(bool isHead, int oldValue)
        {
            if (DialogResult.Yes != 
                DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_ConfirmDeleteAddress"), MessageButtons.YesOrNo, MessageIcons.Question))
            {
                Category tabas = (AlgorithmItems.TabsA?[0] as Tab).CategorysA?.FirstOrDefault(x => ((Category)x).NameA == "Tab_PLCAddress") as Category;
                if (tabas == null)
                    return true;

                // 不在删除该软元件的情况下改变了头地址
                string paramName = isHead ? "HeadAddress" : "RegisterNum";

                int ret = GatewaySdkManager.Instance.GW_SetModuleParam(nNodeID, paramName, oldValue.ToString(), -1);

                NameValueItem item_0 = tabas.ItemsA.ToList().Find(p => (p as NameValueItem).Name == paramName) as NameValueItem;
                if (item_0 != null)
                {
                    (item_0 as Integer).CurValueA = oldValue;
                }

                return false;
            }
            return true;
        }
        /// <summary>
        /// 通信类型改变--获取通信参数 CommunicationType
        /// </summary>
        internal void CommunicationTypeChanged()
        {
            // Counts the visible items in the communication parameter category, found under
            // "Tab_Com Param" or its localized name, and gives the address panel more height when
            // fewer rows of parameters are shown.
            int visibleCount = 0;

            Category tabas = (AlgorithmItems.TabsA?[0] as Tab).CategorysA?.FirstOrDefault(x => ((Category)x).NameA == "Tab_Com Param" || ((Category)x).NameA == "通信参数") as Category;
            if (tabas == null)
                return;

            foreach (object p in tabas.ItemsA)
            {
                if ((p as NameValueItem).CustomVisibleA)
                {
                    visibleCount++;
                }
            }

            if (this.addressDataSet != null)
            {
                // Two parameters fit per row of 35. Example: 3 visible items take (3 + 1) / 2 = 2
                // rows, giving (4 - 2) * 35 = 70 plus BaseHeight. 5 items take 3 rows and give 35.
                this.addressDataSet.AddressHeightA = (4 - ((visibleCount + 1) / 2)) * 35 + addressDataSet.BaseHeight;
            }
        }

        /// <summary>
        /// 获取当前列表子项
        /// </summary>
        /// <returns></returns>
        public ObservableCollection<object> GetCurrentAddress(int id = 0)
        {
            // Builds the choices for the association drop-down. The first entry is "please choose"
            // with value 0, meaning no association. Then come all other addresses with polling
            // enabled. The address with the given id is excluded, so it cannot associate with
            // itself.
            ObservableCollection<object> enumEntry = new ObservableCollection<object>();
            EnumEntry item = new EnumEntry() { DisplayName = AppLocalizationService.GetLang("Lang_PlzChoose"), Value = 0 };
            enumEntry.Add(item);
            foreach (var p in this.EnumEntrysA)
            {
                if (p.nNodeID != id && p.IsPollEnable == true)
                {
                    EnumEntry entry = new EnumEntry() { DisplayName = p.DisplayNameA, Value = p.nNodeID };
                    enumEntry.Add(entry);
                }
            }
            return enumEntry;
        }

        /// <summary>
        /// 更新已展开的地址关联关系
        /// </summary>
        public void UpdataAssociatedAddress(bool isDelete = false, int changedId = -1)
        {
            // Queries AssociatedAddress for every address. With isDelete, any address whose value
            // equals changedId as text is reset to "0". Without isDelete, nothing is written.
            foreach (CommunicationAddress item in EnumEntrysA)
            {
                // 下发查询
                string value = "";
                int nRet = GatewaySdkManager.Instance.GW_GetModuleParam(this.nNodeID, "AssociatedAddress", ref value, item.nNodeID);

                if (isDelete && changedId.ToString() == value)
                {
                    nRet = GatewaySdkManager.Instance.GW_SetModuleParam(this.nNodeID, "AssociatedAddress", "0", item.nNodeID);
                }
            }
        }

        /// <summary>
        /// 寄存器处理关联关系恢复
        /// </summary>
        /// <param name="id"></param>
        public void RecoverAssociatedAdr(int id = -1, AlgorithmTabRoot root = null)
        {
            // Prepares an address's dialog tab. It subscribes the manager to PollEnable changes,
            // fills and subscribes the AssociatedAddress list, then loads the stored association
            // from the SDK. Ids of 0 or less and a null root do nothing.
            if (id <= 0)
            { return; }

            if (root == null)
                return;

            Category tabas = (root.TabsA?[0] as Tab).CategorysA?.FirstOrDefault(x => ((Category)x).NameA == "Tab_Com Param") as Category;
            if (tabas == null)
                return;

            object p = tabas.ItemsA.ToList().FirstOrDefault(x => (x is NameValueItem) && ((x as NameValueItem).Name == "PollEnable"));
            if ((p != null) && (p as GateWay.XmlParser.ParamTab.Boolean) != null)
            {
                // 注册值为真值改变事件
                (p as GateWay.XmlParser.ParamTab.Boolean).OnValueChanged
                    += CommunicationDeviceMgr.Instance.PollStatus_OnValueChanged;
            }

            object p1 = tabas.ItemsA.ToList().FirstOrDefault(x => (x is NameValueItem) && ((x as NameValueItem).Name == "AssociatedAddress"));
            if ((p1 != null) && (p1 as EnumEntryAdr) != null)
            {
                (p1 as EnumEntryAdr).EnumEntrysA = GetCurrentAddress(id);
                (p1 as EnumEntryAdr).OnValueChanged
                    += CommunicationDeviceMgr.Instance.AssociatedList_OnValueChanged;

                // 下发查询
                string value = "";
                // A failed SDK read leaves the drop-down with its default value.
                int nRet = GatewaySdkManager.Instance.GW_GetModuleParam(this.nNodeID, "AssociatedAddress", ref value, id);
                if (nRet != 0)
                {
                    return;
                }

                if ((p1 as EnumEntryAdr).Value != value)
                {
                    (p1 as EnumEntryAdr).Value = value;
                }
                else
                {
                    // The value already matches and names a real address (not "0"), so polling is
                    // hidden and switched off for the associated address.
                    if (value != "0")
                    {
                        object p2 = tabas.ItemsA.ToList().FirstOrDefault(x => (x is NameValueItem) && ((x as NameValueItem).Name == "PollEnable"));
                        if ((p2 != null) && (p2 as GateWay.XmlParser.ParamTab.Boolean) != null)
                        {
                            // 已关联地址时隐藏并关闭轮询
                            (p2 as GateWay.XmlParser.ParamTab.Boolean).CustomVisibleA = false;
                            (p2 as GateWay.XmlParser.ParamTab.Boolean).CurValueA = false;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// 更新地址类型
        /// </summary>
        /// <param name="addressIdList"></param>
        /// <param name="type"></param>
        public void UpdateAddressType(List<int> addressIdList, int type = 0)
        {
            // Ids with no matching address are skipped.
            foreach (var addressId in addressIdList)
            {
                var addr = this.EnumEntrysA.FirstOrDefault(p => p.NodeID == addressId.ToString());
                addr?.UpdateAddressType(type);
            }
           
        }

        /// <summary>
        /// 初始化关联字典
        /// </summary>
        public void InitAssociatedDic()
        {
            // Creates an empty list for every address first, so the second pass can attach an
            // association regardless of order. Dictionary.Add throws on an existing key, so this
            // expects AssociationDic to start empty. Example: address 5 stored as associated with
            // 2 makes AssociationDic[2] contain 5. Targets outside this device and repeated ids
            // are not added.
            int nRet = -1;
            List<int> addList = this.EnumEntrysA.Select(p => p.nNodeID).ToList();
            foreach (int addId in addList)
            {
                AssociationDic.Add(addId, new List<int>());
            }
            // 寄存器类型
            foreach (CommunicationAddress address in this.EnumEntrysA)
            {
                string strAssociatedAdr = "";
                nRet = GatewaySdkManager.Instance.GW_GetModuleParam(nNodeID, "AssociatedAddress", ref strAssociatedAdr, address.nNodeID);
                int nAssociatedAdr = -1;
                if (int.TryParse(strAssociatedAdr, out nAssociatedAdr) && nAssociatedAdr > 0)
                {
                    if (AssociationDic.Keys.Contains(nAssociatedAdr) && !AssociationDic[nAssociatedAdr].Contains(address.nNodeID))
                        AssociationDic[nAssociatedAdr].Add(address.nNodeID);
                }
            }
        }

        /// <summary>
        /// List style when the PLC address category contains an AddressDataSetA. Grid style when it
        /// does not, or when the category is missing.
        /// </summary>
        public CommunicationDevice.AddressStyle GetAddressStyle()
        {
            // 获取地址显示类型
            Category tabs = (AlgorithmItems.TabsA?[0] as Tab).CategorysA?.FirstOrDefault(x => ((Category)x).NameA == "Tab_PLCAddress") as Category;
            if (tabs == null)
                return CommunicationDevice.AddressStyle.GRID_STYLE;
            object objGridType = tabs.ItemsA.ToList().Find(p => p is AddressDataSetA);
            if (objGridType != null)
                return CommunicationDevice.AddressStyle.LIST_STYLE;
            return CommunicationDevice.AddressStyle.GRID_STYLE;
        }

        /// <summary>
        /// 块管理类对象释放
        /// </summary>    
        public void Dispose()
        {
            // Disposes every address, then unsubscribes the manager's HeadAddress, RegisterNum and
            // Communicationmode handlers from the PLC address category. If that category is
            // missing, it returns after disposing the addresses.
            foreach (CommunicationAddress item in EnumEntrysA)
            {
                item.Dispose();
            }

            if (AlgorithmItems != null)
            {
                Category tabas = (AlgorithmItems.TabsA?[0] as Tab).CategorysA?.FirstOrDefault(x => ((Category)x).NameA == "Tab_PLCAddress") as Category;
                if (tabas == null)
                    return;

                object p = tabas.ItemsA.ToList().FirstOrDefault(x => x is NameValueItem && (x as NameValueItem).Name == "HeadAddress");

                // 取消订阅寄存器头部地址改变后的处理
                if (p != null && p as Integer != null)
                {
                    (p as Integer).OnValueChanged -= CommunicationDeviceMgr.Instance.HeadAddressChanged;
                }

                object p2 = tabas.ItemsA.ToList().FirstOrDefault(x => x is NameValueItem && (x as NameValueItem).Name == "RegisterNum");

                // 取消订阅寄存器数量改变后的处理
                if (p2 != null && p2 as Integer != null)
                {
                    (p2 as Integer).OnValueChanged -= CommunicationDeviceMgr.Instance.RegisterNumChanged;
                }

                // 取消订阅寄存器软元件更改改变后的处理
                object p1 = tabas.ItemsA.ToList().FirstOrDefault(x => x is NameValueItem && (x as NameValueItem).Name == "Communicationmode");

                if (p1 != null && p1 as Enumeration != null)
                {
                    (p1 as Enumeration).OnSelectChanged -= CommunicationDeviceMgr.Instance.CommunicationTypeChanged;
                }
            }
        }

        /// <summary>
        /// Checks active TCP listeners for "TcpServerModule" and active UDP listeners for
        /// "UdpModule". Any other module name returns false. Example: a TCP listener on port 502
        /// makes PortInUse(502, "TcpServerModule") true.
        /// </summary>
        public bool PortInUse(int port, string ModuleName)
        {
            bool inUse = false;

            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            System.Net.IPEndPoint[] ipEndPoints = null;
            if (ModuleName == "TcpServerModule")
            {
                ipEndPoints = ipGlobalProperties.GetActiveTcpListeners();
            }
            else if(ModuleName == "UdpModule")
            {
                ipEndPoints = ipGlobalProperties.GetActiveUdpListeners();
            } 
            if(ipEndPoints != null)
            {
                foreach (System.Net.IPEndPoint endPoint in ipEndPoints)
                {
                    if (endPoint.Port == port)
                    {
                        inUse = true;
                        break;
                    }
                }
                ipEndPoints = null;
            }
            ipGlobalProperties = null;
            return inUse;
        }
    }
}
