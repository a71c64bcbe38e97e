/*
 * Keeps the gateway's communication devices and their addresses as one shared, bindable list, and
 * keeps that list in step with the gateway SDK. Loading runs LoadModule → AddModule → AddNewItems
 * → AddAddress → AddNewAddress. Each module's parameters are read from the SDK and written into a
 * parameter tree loaded from the module's XML table, and the resulting device and its addresses
 * are appended to ItemsA through the UI dispatcher. UI commands then add, rename, delete, reorder,
 * clear and send through the item held in CurCommDevice; the parameter change handlers and the
 * association dictionary updates read that same selection. Data from the SDK receive event is
 * routed by module and address id to the matching item once IsGetParamComplete is true, and each
 * item's Index is kept equal to its list position because the move buttons depend on it.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Mvvm;
using Mvvm.Commands;
using System.Xml.Linq;
using System.Windows;
using GateWayServer;
using GateWayCommonLib;
using Dorderix.Util;
using Apps.Log;

using GateWay.Data;
using Dorderix.Xml;
using GateWay.XmlParser.ParamTab;
using static GateWay.Localization.CurrentPathHelper;
using static Apps.Localization.AppLocalizationService;
using VeldeDor.Controls;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using static GateWayServer.GatewaySdkDefine;
using System.Xml.Schema;
using GateWay.Localization;
using Apps.Localization;

namespace GateWayFramework
{
    /// <summary>
    /// Communication device manager.
    /// </summary>
    public class CommunicationDeviceMgr : GwModule
    {
        public static bool IsShowMsg = false;
        public static bool IsVM = false;
        /// <summary>
        /// Is current remote pattern.
        /// </summary>
        public static bool IsRemoteMode = false;
        /// <summary>
        /// data lock object.
        /// </summary>
        internal static readonly object lockObj = new object();
        /// <summary>
        /// Many members go through this field or Instance rather than this; both name the same
        /// object as long as only this instance is created. It is built on first use of the type,
        /// and its constructor subscribes to the SDK receive event, so each further construction
        /// through the public constructor would add another subscriber.
        /// </summary>
        private static readonly CommunicationDeviceMgr instance = new CommunicationDeviceMgr();
        /// <summary>
        /// Caps both the number of devices in ItemsA and the number of addresses under one device.
        /// AddCmdExecute and AddAddressCmdExecute warn and stop once the count has reached 990.
        /// </summary>
        private const int MAX_DEVICE_COUNT = 990;
        public const int RECV_MAX = 8192;      /// maximum receive data size
        public const int RECV_MAX_PACK = 200; /// maximum heart beat packet received data size/// 
        public const int PORT_MAX = 65535;      /// communications device the maximum port

        /// <summary>
        /// Update the comm device dlg.
        /// </summary>
        public event UpdateCommDeviceDelegate UpdateCommDeviceDlg = null;
        /// <summary>
        /// Is gets param complete.
        /// </summary>
        public bool IsGetParamComplete = false;
        /// <summary>
        /// Current comm device.
        /// </summary>
        private object CurCommDevice = null;
        /// <summary>
        /// The communication devices.
        /// </summary>
        private ObservableCollection<object> Items = new ObservableCollection<object>();
        /// <summary>
        /// Move the down enable.
        /// </summary>
        private bool moveDownEnable = false;
        /// <summary>
        /// The move up enable.
        /// </summary>
        private bool moveUpEnable = false;
        /// <summary>
        /// Determine whether can to send button show
        /// </summary>
        private string isSendButtonVisiable = "Collapsed";
        /// <summary>
        /// Determine whether can to accept button show
        /// </summary>
        private string isReceiveButtonVisiable = "Visible";
        /// <summary>
        /// The select null.
        /// </summary>
        private string strNoChoice = AppLocalizationService.GetLang("Lang_PlzChoose");
        /// <summary>
        /// The current dll path name.
        /// </summary>
        public string strDllName = CurrentPathHelper.Instance.GetCurrentPath();
        /// <summary>
        /// Is the type is hex pattern.
        /// </summary>
        private bool isHexShow = false;
        /// <summary>
        /// Is the send is hex pattern.
        /// </summary>
        private bool isHexSend = false;
        /// <summary>
        /// The send text.
        /// </summary>
        private string _sendText = "TestData";
        /// <summary>
        /// Selected the serial port type.
        /// </summary>
        private string selectSerialType = "485";

        /// <summary>
        /// Initializes a new instance of the <see cref="CommunicationDeviceMgr"/> class.
        /// </summary>
        public CommunicationDeviceMgr()
        {
            // The SDK hands over module id, address id and bytes, and DeviceReceiveDataExecute
            // drops them until IsGetParamComplete is true.
            GatewaySdkManager.Instance.DeviceReceiveDataEevnt += new Action<int, int, byte[]>(DeviceReceiveDataExecute);
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        public static CommunicationDeviceMgr Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Gets the maximum device count.
        /// </summary>
        public int MaxDevCount
        {
            // Exposes MAX_DEVICE_COUNT on the instance so bindings and both add commands compare
            // against the same limit.
            get { return MAX_DEVICE_COUNT; }
        }

        /// <summary>
        /// Communication devices
        /// </summary>
        public ObservableCollection<object> ItemsA
        {
            get { return Items; }
            // Replacing the collection raises the change so bound views rebind. The new items'
            // Index values are not renumbered here, yet MoveCurCommDevice and UpdateMoveEnable
            // assume that Index matches position.
            set
            {
                Items = value;
                OnPropertyChanged("ItemsA");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether move up is enabled.
        /// </summary>
        public bool MoveUpEnable
        {
            get { return moveUpEnable; }
            // The setter raises no change notification. UpdateMoveEnable and DisableMove set both
            // flags first and only then raise MoveUpEnable and MoveDownEnable, so the view
            // receives one consistent pair.
            set
            {
                if (value != moveUpEnable)
                {
                    moveUpEnable = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether move down is enabled.
        /// </summary>
        public bool MoveDownEnable
        {
            // Same pattern as MoveUpEnable: a silent setter whose notification is raised by
            // UpdateMoveEnable or DisableMove.
            get { return moveDownEnable; }
            set
            {
                if (value != moveDownEnable)
                {
                    moveDownEnable = value;
                }
            }
        }

        /// <summary>
        /// The send text.
        /// </summary>
        public string SendText
        {
            get { return _sendText; }
            set
            {
                // Notifies only on a real change. The hex conversion and the clear command both
                // write through here, so the text box follows them.
                if (value != _sendText)
                {
                    _sendText = value;
                    OnPropertyChanged("SendText");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the serial type is shown.
        /// </summary>
        public bool IsShowSerialType
        {
            // Mirrors the static IsRemoteMode with no change notification, so a binding keeps
            // whatever value it read when it first bound.
            get { return IsRemoteMode; }
        }

        /// <summary>
        /// Gets the serial types.
        /// </summary>
        public List<string> SerialTyps
        {
            // A new list is built on every read, and it gives the three serial types in this fixed
            // order.
            get { return new List<string>() { "485", "232", "422" }; }
        }

        /// <summary>
        /// Selected the serial port type.
        /// </summary>
        public string SelectSerialType
        {
            get { return selectSerialType; }
            set
            {
                if (selectSerialType != value)
                {
                    // The SDK is asked to switch the mode first, and the field changes only when
                    // GW_SetSvcSerialMode returns 0.
                    if (GatewaySdkManager.Instance.GW_SetSvcSerialMode(value) == 0)
                    {
                        selectSerialType = value;
                    }
                }
                // Raised even when the SDK rejected the value or nothing changed. A bound selector
                // then re-reads the field and shows the mode actually in force rather than the
                // rejected choice.
                OnPropertyChanged("SelectSerialType");
            }
        }

        #region MoveUp
        /// <summary>
        /// move up operation command
        /// </summary>
        private ICommand moveUpCommand = null;

        /// <summary>
        /// Gets the move up command.
        /// </summary>
        /// <value>
        /// The move up command.
        /// </value>
        public ICommand MoveUpCommand => moveUpCommand ?? (moveUpCommand = new DelegateCommand(MoveUpCommandExecute));

        /// <summary>
        /// move up
        /// </summary>
        public void MoveUpCommandExecute()
        {
            // A step of -1 moves the selection one place toward the top; MoveCurCommDevice handles
            // devices and addresses alike.
            MoveCurCommDevice(-1);
        }
        #endregion

        #region MoveDown
        /// <summary>
        /// move down operation command
        /// </summary>
        private ICommand moveDownCommand = null;

        /// <summary>
        /// Gets the move down command.
        /// </summary>
        /// <value>
        /// The move down command.
        /// </value>
        public ICommand MoveDownCommand => moveDownCommand ?? (moveDownCommand = new DelegateCommand(MoveDownCommandExecute));

        /// <summary>
        /// move down
        /// </summary>
        public void MoveDownCommandExecute()
        {
            // A step of +1 moves the selection one place toward the bottom.
            MoveCurCommDevice(1);
        }

        /// <summary>
        /// Moves the selected device among the devices, or the selected address among its device's
        /// addresses, by one place. The SDK has no call that reorders modules or addresses, so the
        /// order is that of these lists; each Index is renumbered as RemoveDevice does.
        /// </summary>
        private void MoveCurCommDevice(int step)
        {
            // The device test comes first, so an item that casts to CommunicationDevice is moved
            // as a device. An item that is neither a device nor an address only refreshes the
            // enable flags.
            CommunicationDevice dev = CurCommDeviceA as CommunicationDevice;
            CommunicationAddress address = CurCommDeviceA as CommunicationAddress;
            if (dev != null)
            {
                // Index must equal the item's position, and Index + step must stay inside the
                // list, because ObservableCollection.Move throws otherwise; the buttons are
                // disabled at the ends for this reason. Example: with devices A, B, C and B
                // selected (Index 1), moving down calls Move(1, 2), and the loop then renumbers
                // A=0, C=1, B=2.
                ItemsA.Move(dev.Index, dev.Index + step);
                // Every index is rewritten after the move because two items changed places. The
                // cast assumes ItemsA holds only CommunicationDevice objects.
                for (int i = 0; i < ItemsA.Count; i++)
                {
                    (ItemsA[i] as CommunicationDevice).Index = i;
                }
            }
            else if (address != null)
            {
                // Addresses move only within their parent device's EnumEntrysA, so this path never
                // moves an address to another device.
                ObservableCollection<CommunicationAddress> addresses = (address.Parent as CommunicationDevice).EnumEntrysA;
                addresses.Move(address.Index, address.Index + step);
                for (int i = 0; i < addresses.Count; i++)
                {
                    addresses[i].Index = i;
                }
            }
            // Recomputed after the move because the moved item may now be first or last. B moved
            // to Index 2 in a three-item list turns MoveDown off and MoveUp on.
            UpdateMoveEnable();
        }
        #endregion

        #region AddCommand device
        /// <summary>
        /// add device operation command
        /// </summary>
        private DelegateCommand _AddCommand = null;

        /// <summary>
        /// Gets the add command.
        /// </summary>
        /// <value>
        /// The add command.
        /// </value>
        public ICommand AddCommand
        {
            get
            {
                // The command is created on first read and reused afterwards, so every binding
                // gets the same instance.
                if (_AddCommand == null)
                    _AddCommand = new DelegateCommand(AddCmdExecute);

                return _AddCommand;
            }
        }

        private void AddCmdExecute()
        {
            // Checked before the dialog opens. At 990 devices the warning shows the localized text
            // for that key followed by " :990", and nothing is added.
            int count = ItemsA.Count;
            if (count >= MaxDevCount)
            {
                DorderixMessageBox.Show(AppLocalizationService.GetLang("最多添加") + " :" + MaxDevCount.ToString(), MessageButtons.Normal, MessageIcons.Warning);
                return;
            }

            // The count taken before the dialog is compared with the count after it. Only a change
            // in count is treated as an addition, so cancelling the dialog keeps the old
            // selection.
            int old = ItemsA.Count;
            AddComunicateDevice dlg = new AddComunicateDevice();

            WindowManager.ShowDialog("AddCommunicationDeviceDlg", dlg);

            //最后一个nodeID
            int newCount = ItemsA.Count;
            if (ItemsA.Count > 0 && old != newCount)
            {
                // AddCommunicateDevice appends at the end, so the last item is the one just added.
                // Setting IsSelected as well lets the tree highlight it.
                CurCommDeviceA = ItemsA[ItemsA.Count - 1];
                (CurCommDeviceA as CommunicationDevice).IsSelected = true;
            }
        }

        /// <summary>
        /// Adds the communicate device.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns></returns>
        public int AddCommunicateDevice(CommunicationDevice device)
        {
            // Creates the module in the SDK first. The local device is added only when
            // GW_AddModule returns 0, and that return code is handed back unchanged so the caller
            // can report a failure.
            uint outNewId = 0;
            int iRet = GatewaySdkManager.Instance.GW_AddModule(device.ModuleName, device.Name, ref outNewId);
            if (iRet == 0)
            {
                // The SDK assigns the node id through the ref argument. That id is the key used
                // later by receive routing, sending and binding lookups.
                device.nNodeID = (int)outNewId;

                Instance.ItemsA.Add(device);
                // Index is the position just appended to: with three devices already listed, the
                // new one gets Index 3.
                device.Index = Instance.ItemsA.Count - 1;
                CurCommDeviceA = device;
                // The send and receive item managers and the UpdateCommDeviceDlg listeners learn
                // of the new module by node id. Address 0 is passed because no address is
                // involved.
                Instance.UpdateEventBindAddress(device.nNodeID, 0, null, CommDeviceOperate.AddDevice);
                device.AlgorithmItems.InitItemsValueUnit();


                //设置通信状态
                string strRead = "";
                // ConnectState is read back so the new item starts with the SDK's connection
                // state. A failed read leaves IsConnected untouched.
                int iRet2 = GatewaySdkManager.Instance.GW_GetModuleParam(device.nNodeID, "ConnectState", ref strRead);
                if (iRet2 == 0)
                {
                    // Compared against "true" in any letter case; any other text, such as "1",
                    // counts as disconnected.
                    device.IsConnected = (strRead.ToLower() == "true" ? true : false);
                }
            }
            return iRet;
        }
        #endregion

        #region  new 添加地址
        /// <summary>
        /// Gets the add address command.
        /// </summary>
        /// <value>
        /// The add address command.
        /// </value>
        public ICommand AddAddressCommand
        {
            get
            {
                if (_AddAddressCommand == null)
                    _AddAddressCommand = new DelegateCommand(AddAddressCmdExecute);

                return _AddAddressCommand;
            }
        }
        /// <summary>
        /// add address operation command
        /// </summary>
        private DelegateCommand _AddAddressCommand = null;     //添加设备地址

        private void AddAddressCmdExecute()
        {
            // Only the selected device's addresses are counted against the 990 limit.
            if (CurCommDeviceA == null) return;
            int count = (CurCommDeviceA as CommunicationDevice).EnumEntrysA.Count;
            if (count >= MaxDevCount)
            {
                DorderixMessageBox.Show(AppLocalizationService.GetLang("最多添加") + " :" + MaxDevCount.ToString(), MessageButtons.Normal, MessageIcons.Warning);
                return;
            }

            AddCommunicateAddress dlg = new AddCommunicateAddress();

            string moduleName = (CurCommDeviceA as CommunicationDevice).ModuleName;

            // For a module named X, the address table is looked for first at
            // strDllName\Module\X\XAddressAlgorithmTab.xml and then at
            // strDllName\GateWay\Module\X\XAddressAlgorithmTab.xml. When neither file exists, the
            // command returns with no dialog and no message.
            string xml = strDllName + "\\Module\\" + moduleName + "\\" + moduleName + "AddressAlgorithmTab.xml";

            //dbug模式下沿用以前的模块路径
            if (!File.Exists(xml))
            {
                xml = strDllName + "\\GateWay\\Module\\" + moduleName + "\\" + moduleName + "AddressAlgorithmTab.xml";
                if (!File.Exists(xml))
                {
                    return;
                }
            }
            dlg.AddressName = "Address";
            // The dialog gets a freshly loaded parameter tree for this table each time it opens.
            dlg.DeviceAddressAlgorithmTabItems = AlgorithmTabRoot.GetInstance(xml);
            WindowManager.ShowDialog("AddCommunicationAddressDlg", dlg);
        }

        /// <summary>
        /// Sets the address event.
        /// </summary>
        /// <param name="root">The root.</param>
        internal void SetAddressEvent(AlgorithmTabRoot root)
        {
            // Wires an address parameter tree so that changes to AssociatedAddress and PollEnable
            // reach the handlers below. It does nothing unless the selection is a device, and the
            // association choices it offers are that device's addresses.
            if (root != null)
            {
                if (CurCommDevice != null && CurCommDevice is CommunicationDevice)
                {
                    CommunicationDevice device = CurCommDevice as CommunicationDevice;
                    // Only the first tab is searched, for a category named "Tab_Com Param";
                    // without that category no handler is attached.
                    Category category = (root.TabsA?[0] as Tab).CategorysA?.FirstOrDefault(x => ((x as Category).NameA == "Tab_Com Param")) as Category;

                    if (category == null) return;
                  
                    // The item must be a NameValueItem named AssociatedAddress and also an
                    // EnumEntryAdr before it receives the address list.
                    object valueItem = category.ItemsA.FirstOrDefault(p => p is GateWay.XmlParser.ParamTab.NameValueItem && (p as GateWay.XmlParser.ParamTab.NameValueItem).Name == "AssociatedAddress");

                    //关联地址
                    EnumEntryAdr item = valueItem as EnumEntryAdr;
                    if (valueItem != null && item != null)
                    {
                        item.EnumEntrysA = device.GetCurrentAddress(0);
                        // Removing before adding keeps a single subscription when this runs again
                        // for the same tree, so one change does not update the dictionary twice.
                        item.OnValueChanged -= AssociatedList_OnValueChanged;
                        item.OnValueChanged += AssociatedList_OnValueChanged;
                    }

                    //轮询状态
                    object pollState = category.ItemsA.FirstOrDefault(p => p is GateWay.XmlParser.ParamTab.NameValueItem && (p as GateWay.XmlParser.ParamTab.NameValueItem).Name == "PollEnable");

                    GateWay.XmlParser.ParamTab.Boolean poll = pollState as GateWay.XmlParser.ParamTab.Boolean;
                    if (pollState != null && poll != null)
                    {
                        // Same remove-then-add pattern for PollEnable, for the same reason.
                        poll.OnValueChanged -= PollStatus_OnValueChanged;
                        poll.OnValueChanged += PollStatus_OnValueChanged;
                    }
                }
            }
        }

        /// <summary>
        /// assoicated address value changed
        /// </summary>
        /// <param name="value"></param>
        /// <param name="oldVlue"></param>
        /// <param name="node"></param>
        public void AssociatedList_OnValueChanged(int value, int oldVlue, BaseNode node)
        {
            // Runs when an address's AssociatedAddress choice changes: node is the category
            // holding the item, value is the new choice and oldVlue the previous one. The
            // dictionary is touched only when the category's top node is an AlgorithmTabRoot owned
            // by a CommunicationAddress; for other trees only the PollEnable reset below happens.
            if (CurCommDevice != null && CurCommDevice is CommunicationDevice)
            {
                if (node == null)
                {
                    return;
                }
                Category category = node as Category;
                if (category == null)
                {
                    return;
                }
                object valueItem = category.ItemsA.FirstOrDefault(p => p is GateWay.XmlParser.ParamTab.NameValueItem && (p as GateWay.XmlParser.ParamTab.NameValueItem).Name == "PollEnable");
                GateWay.XmlParser.ParamTab.Boolean pollEnable = null;
                if (valueItem != null && (pollEnable = valueItem as GateWay.XmlParser.ParamTab.Boolean) != null)
                {
                    //只有自动使能的子地址进行关联判定
                    (pollEnable as NameValueItem).CustomVisibleA = (value == 0 ? true : false);
                    // Polling is switched off on every change of association, whether the item
                    // ends up shown or hidden.
                    pollEnable.CurValueA = false;
                }
                object root = category.GetTopBaseNode();
                AlgorithmTabRoot item = root as AlgorithmTabRoot;
                if (item != null && item.Owner != null && item.Owner is CommunicationAddress)
                {
                    CommunicationAddress address = item.Owner as CommunicationAddress;
                    string strRead = "";
                    // The association is read back from the SDK for this address rather than taken
                    // from value, so the dictionary follows what the SDK holds.
                    int iRet = GatewaySdkManager.Instance.GW_GetModuleParam((address.Parent as CommunicationDevice).nNodeID, "AssociatedAddress", ref strRead, address.nNodeID);
                    int val = -1;
                    // An empty or non-numeric reply, or a negative number, leaves the dictionary
                    // unchanged. Example: address 3 moving from association 1 to 2, with the SDK
                    // reporting "2", calls UpdateAssociationDic(2, 1, 3, AssociateChange), which
                    // moves 3 from the list under 1 to the list under 2.
                    if (Int32.TryParse(strRead, out val) && val >= 0)
                    {
                        UpdateAssociationDic(val, oldVlue, address.nNodeID, AssociateDicType.AssociateChange);
                    }
                }
            }
        }

        /// <summary>
        /// poll status value changed
        /// </summary>
        /// <param name="value"></param>
        /// <param name="node"></param>
        public void PollStatus_OnValueChanged(bool value, BaseNode node)
        {
            // Runs when an address's PollEnable box changes. Like the association handler, it
            // finds the owning address through the tree's top node and reads the stored value back
            // from the SDK.
            if (CurCommDevice != null && CurCommDevice is CommunicationDevice)
            {
                if (node == null)
                {
                    return;
                }
                Category category = node as Category;
                if (category == null)
                {
                    return;
                }

                object root = category.GetTopBaseNode();
                AlgorithmTabRoot item = root as AlgorithmTabRoot;
                if (item != null && item.Owner != null && item.Owner is CommunicationAddress)
                {
                    CommunicationAddress address = item.Owner as CommunicationAddress;
                    string strRead = "";
                    int iRet = GatewaySdkManager.Instance.GW_GetModuleParam((address.Parent as CommunicationDevice).nNodeID, "PollEnable", ref strRead, address.nNodeID);
                    if (iRet == 0)
                    {
                        // The reply becomes 1 for "true" in any letter case and 0 for anything
                        // else; a failed read skips the dictionary update.
                        int pollStatus = (strRead.ToLower() == "true" ? 1 : 0);
                        UpdateAssociationDic(pollStatus, 0, address.nNodeID, AssociateDicType.PollChange);
                    }
                }
            }
        }

        #endregion

        #region ModifyDevice
        /// <summary>
        /// Gets the modify device command.
        /// </summary>
        /// <value>
        /// The modify device command.
        /// </value>
        public ICommand ModifyDeviceCommand
        {
            get
            {
                if (_ModifyDeviceCommand == null)
                    _ModifyDeviceCommand = new DelegateCommand(ModifyDeviceCmdExecute);

                return _ModifyDeviceCommand;
            }
        }
        /// <summary>
        /// modify device operation command
        /// </summary>
        private DelegateCommand _ModifyDeviceCommand = null;     //修改设备

        private void ModifyDeviceCmdExecute()
        {
            // Pre-fills the dialog with the name of the selected device or address. Any other
            // selection type opens it with an empty name.
            if (CurCommDeviceA == null) return;


            ModifyCommunicateDevice dlg = new ModifyCommunicateDevice();
            string strDeviceName = "";
            CommunicationDevice dev = CurCommDeviceA as CommunicationDevice;
            if (dev != null)
            {
                strDeviceName = dev.Name;
            }
            else
            {
                CommunicationAddress  address = CurCommDeviceA as CommunicationAddress;
                if (address != null)
                {
                    strDeviceName = address.Name;
                }
            }
            dlg.DeviceName = strDeviceName;
            WindowManager.ShowDialog("ModifyCommunicationDeviceDlg", dlg);
        }
        #endregion
        #region DeleteDevice
        /// <summary>
        /// Gets the delete device command.
        /// </summary>
        /// <value>
        /// The delete device command.
        /// </value>
        public ICommand DeleteDeviceCommand
        {
            get
            {
                if (_deleteDeviceCommand == null)
                    _deleteDeviceCommand = new DelegateCommand(DeleteDeviceCmdExecute);

                return _deleteDeviceCommand;
            }
        }
        /// <summary>
        /// delete device operation command
        /// </summary>
        private DelegateCommand _deleteDeviceCommand = null;     //删除设备

        private void DeleteDeviceCmdExecute()
        {
            // Deletes the selected device, or the selected address from its parent device, and
            // then picks a new selection.
            if (CurCommDeviceA == null) return;
            CommunicationDevice dev = CurCommDeviceA as CommunicationDevice;
            if (dev != null)
            {
                string strDeviceName = dev.NodeID;
                // The position is taken before removal because RemoveDevice renumbers the
                // remaining devices.
                int index = dev.Index;
                // A nonzero result means the SDK refused the delete and the local list is
                // untouched, so only the error is shown.
                int iRet = RemoveDevice();
                if (iRet != 0)
                {
                    DorderixMessageBox.Show("Lang_InfoTips", "Lang_DeleteFail", MessageButtons.Normal, MessageIcons.Error);
                    return;
                }

                if (ItemsA.Count > 0)
                {
                    // Selects the device that moved into the deleted slot, or the first one when
                    // the deleted device was last. Example: deleting Index 2 of five selects the
                    // former Index 3, now at 2. Deleting Index 4 of five leaves four items; 4 > 4
                    // fails, so Index 0 is selected.
                    int itemsIndex = ItemsA.Count > index ? index : 0;

                    CurCommDeviceA = ItemsA[itemsIndex];
                    (CurCommDeviceA as CommunicationDevice).IsSelected = true;
                }

                // dev still refers to the removed device, so its node id is what the send and
                // receive managers and the dialog listeners are told to unbind.
                Instance.UpdateEventBindAddress(dev.nNodeID, 0, null, CommDeviceOperate.DeleteDevice);
            }
            else
            {
                CommunicationAddress address = CurCommDeviceA as CommunicationAddress;
                if (address != null)
                {
                    int index = address.Index + 1;

                    // The address is removed by its NodeID through the parent device, which owns
                    // the address list.
                    int iRet = (address.Parent as CommunicationDevice).RemoveAddress(address.NodeID);
                    if (iRet != 0)
                    {
                        DorderixMessageBox.Show("Lang_InfoTips", "Lang_DeleteFail", MessageButtons.Normal, MessageIcons.Error);
                        return;
                    }
                    if (ItemsA.Count > 0)
                    {
                        // After an address is removed, the selection moves to the first device
                        // rather than to a sibling address.
                        CurCommDeviceA = ItemsA[0];
                        (CurCommDeviceA as CommunicationDevice).IsSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Current communications device
        /// </summary>
        public object CurCommDeviceA
        {
            get { return CurCommDevice; }
            set
            {
                // The field is set and the notification raised even when the same object is
                // assigned again, so re-selecting an item also refreshes the move flags.
                CurCommDevice = value;
                OnPropertyChanged("CurCommDeviceA");
                if (value == null)
                {
                    // With nothing selected, both move buttons are disabled.
                    DisableMove();
                }
                else
                {
                    UpdateMoveEnable();
                }
            }
        }
        #endregion

        #region SelecteItemChanged
        /// <summary>
        /// Gets the selected changed command.
        /// </summary>
        /// <value>
        /// The selected changed command.
        /// </value>
        public ICommand SelectedChangedCommand
        {
            get
            {
                if (_selectedChangedCommand == null)
                    _selectedChangedCommand = new DelegateCommand<object>(SelectChangedExecute);

                return _selectedChangedCommand;
            }
        }
        /// <summary>
        /// select item change operation command
        /// </summary>
        private DelegateCommand<object> _selectedChangedCommand = null;

        private void SelectChangedExecute(object obj)
        {
            // Null, and objects that are neither devices nor addresses, leave the current
            // selection as it was.
            if (obj == null) return;
            //设备
            CommunicationDevice commDevice = obj as CommunicationDevice;
            if (commDevice != null)
            {
                CurCommDeviceA = commDevice;
            }
            else
            {
                CommunicationAddress commAdd = obj as CommunicationAddress;
                if (commAdd != null)
                {
                    CurCommDeviceA = commAdd;
                }
            }
        }
        #endregion

        #region clear operate
        ICommand _clearCommand = null;
        public ICommand ClearCommand => _clearCommand ?? (_clearCommand = new DelegateCommand<object>(ClearCmdExecute));

        private void ClearCmdExecute(object obj)
        {
            // Takes the static lockObj so that clearing does not interleave with any other code
            // holding the same lock.
            lock (lockObj)
            {
                if (obj == null) return;
                string strValue = obj.ToString();
                // The parameter is compared by its string form. "receive" wipes the selected
                // item's received records and counters, "send" empties the send box, and any other
                // value does nothing.
                if (strValue == "receive")
                {
                    if(instance.CurCommDeviceA ==null)  return;
                    CommunicationDevice dev = instance.CurCommDeviceA as CommunicationDevice;
                    if (dev != null)
                    {
                        dev.ChszRecvRecord?.Clear();
                        dev.ChszRecvTime?.Clear();
                        dev.RecvLen = 0;
                        dev.RecvMsgRecord = "";
                        dev.RecvMsgRecordLen = 0;
                        dev.updataIndex = 0;
                    }
                    else
                    {
                        CommunicationAddress address = instance.CurCommDeviceA as CommunicationAddress;
                        if (address != null)
                        {
                            address.ChszRecvRecord?.Clear();
                            address.ChszRecvTime?.Clear();
                            address.RecvMsgRecord = "";
                            address.RecvLen = 0;
                            address.RecvMsgRecordLen = 0;
                            address.updataIndex = 0;
                        }
                    }
                }
                else if (strValue == "send")
                {
                    //发送
                    this.SendText = "";
                }
            }
        }
        #endregion

        #region   tabchanged
        ///<summary>
        /// tabChanged
        ///</summary>
        ICommand _tabChangedCommand = null;
        public ICommand TabChangedCommand => _tabChangedCommand ?? (_tabChangedCommand = new DelegateCommand<object>(TabChangedExecute));

        public void TabChangedExecute(object obj)
        {
            if (obj == null) return;
            // Expects the TabControl itself as the parameter. Only tabs named ReceiveTab or
            // SendTab switch which action buttons show; any other tab leaves them as they are.
            if (((obj as System.Windows.Controls.TabControl).SelectedItem as System.Windows.Controls.TabItem).Name == "ReceiveTab")
            {
                IsSendButtonVisiable = "Collapsed";
                IsReceiveButtonVisiable = "Visible";
            }
            else if (((obj as System.Windows.Controls.TabControl).SelectedItem as System.Windows.Controls.TabItem).Name == "SendTab")
            {
                IsSendButtonVisiable = "Visible";
                IsReceiveButtonVisiable = "Collapsed";
            }
        }

        /// <summary>
        /// Determine whether can to send button show
        /// </summary>
        public string IsSendButtonVisiable
        {
            get { return isSendButtonVisiable; }
            // When the field is null, the value is stored first, so the comparison that follows
            // finds no change and raises no notification for that first assignment.
            set { if (isSendButtonVisiable == null) { isSendButtonVisiable = value; }; if (value != isSendButtonVisiable) { isSendButtonVisiable = value; OnPropertyChanged("IsSendButtonVisiable"); } }
        }
        /// <summary>
        /// Determine whether can to accept button show
        /// </summary>
        public string IsReceiveButtonVisiable
        {
            get { return isReceiveButtonVisiable; }
            // Same behaviour as IsSendButtonVisiable, for the receive button.
            set { if (isReceiveButtonVisiable == null) { isReceiveButtonVisiable = value; }; if (value != isReceiveButtonVisiable) { isReceiveButtonVisiable = value; OnPropertyChanged("IsReceiveButtonVisiable"); } }
        }
        #endregion

        #region SendData
        ICommand _sendDataCommand = null;
        public ICommand SendDataCommand => _sendDataCommand ?? (_sendDataCommand = new DelegateCommand(SendCmdExecute));

        public void SendCmdExecute()
        {
            // Checks run in this order: a selection exists, the text is not empty, in hex mode the
            // text is valid hex, and the target device is connected. The first failing check shows
            // its message and stops the send.
            if (instance.CurCommDeviceA == null) return;
            if (string.IsNullOrEmpty(this.SendText))
            {
                DorderixMessageBox.Show("Lang_InfoTips", "Lang_PmNameEmpty", MessageButtons.Normal, MessageIcons.Error);
                return;
            }
            if (isHexSend && !CommonTool.CheckHexStr(this.SendText))
            {
                DorderixMessageBox.Show("Lang_InfoTips", "Lang_StringHexErr", MessageButtons.Normal, MessageIcons.Error);
                return;
            }
            CommunicationDevice dev = instance.CurCommDeviceA as CommunicationDevice;
            // A device sends with -1 as the address argument. An address sends through its
            // parent's node id, with its own node id in that place.
            if (dev != null)
            {
                if (!dev.IsConnected)
                {
                    DorderixMessageBox.Show("Lang_InfoTips", "Lang_OpenCommDev", MessageButtons.Normal, MessageIcons.Error);
                    return;
                }
                if (isHexSend)
                {
                    // In hex mode the text is converted to bytes and sent as raw data; otherwise
                    // it is sent as a string.
                    byte[] data = CommonTool.HexStrToByte(this.SendText);
                    //发送数据
                    int iRet = GatewaySdkManager.Instance.GW_SendByteData(dev.nNodeID, data, -1);
                }
                else
                {
                    //发送数据
                    GatewaySdkManager.Instance.GW_SendData(dev.nNodeID, this.SendText, (int)SendDataAddress.SendType.String, 0, -1);
                }
            }
            else
            {
                CommunicationAddress address = instance.CurCommDeviceA as CommunicationAddress;
                if (address != null)
                {
                    CommunicationDevice dev1 = (address.Parent as CommunicationDevice);
                    if (dev1 == null) { return; }
                    // The connection check uses the parent device, because only the device carries
                    // IsConnected here.
                    if (!dev1.IsConnected)
                    {
                        DorderixMessageBox.Show("Lang_InfoTips", "Lang_OpenCommDev", MessageButtons.Normal, MessageIcons.Error);
                        return;
                    }
                    if (isHexSend)
                    {
                        byte[] data = CommonTool.HexStrToByte(this.SendText);
                        GatewaySdkManager.Instance.GW_SendByteData(dev1.nNodeID, data, address.nNodeID);
                    }
                    else
                    {
                        //发送数据
                        GatewaySdkManager.Instance.GW_SendData(dev1.nNodeID, this.SendText, (int)SendDataAddress.SendType.String, 0, address.nNodeID);
                    }
                }
            }
        }
        #endregion

 

        /// <summary>
        /// Shows the data received by a device or one of its addresses.
        /// </summary>
        /// <param name="nModuleId">device module id</param>
        /// <param name="nAddressId">address id</param>
        /// <param name="resultData">received data</param>
        private void DeviceReceiveDataExecute(int nModuleId, int nAddressId, byte[] resultData)
        {
            // Data is ignored until IsGetParamComplete is true, and also when the module id is
            // negative or the data is null.
            if (nModuleId < 0 || resultData == null || !IsGetParamComplete)
            {
                return;
            }
            try
            {
                //设备
                object device = Instance.ItemsA.FirstOrDefault(x => (x as CommunicationDevice).nNodeID == nModuleId);
                if (device == null)
                {
                    return;
                }

                // A positive address id sends the bytes to that address's display, and 0 or a
                // negative id sends them to the device itself. An address id not found under the
                // device drops the data.
                if (nAddressId > 0)
                {
                    CommunicationAddress addrObject = (device as CommunicationDevice).EnumEntrysA.FirstOrDefault(x => x.nNodeID == nAddressId);
                    if (addrObject != null)
                    {
                        addrObject.ShowRecvMsg(resultData);
                    }
                }
                else
                {
                    (device as CommunicationDevice).ShowRecvMsg(resultData);
                }
            }
            catch (System.Exception ex)
            {
                // Errors are logged and not rethrown, so a failure while showing data never
                // propagates back into the SDK's event call.
                LogHelper.objLog.Error("DeviceReceiveDataExecute error:" + ex.ToString());
            }
        }

        /// <summary>
        /// Derives the two move flags from the selection's Index: a device compares against
        /// ItemsA.Count - 1, and an address against its parent's CurAddressCount - 1. Example: with
        /// three devices, Index 0 gives up off and down on, Index 2 gives up on and down off, and a
        /// lone device turns both off.
        /// </summary>
        public void UpdateMoveEnable()
        {

            if (instance != null && instance.CurCommDeviceA != null)
            {
                if (instance.CurCommDeviceA is CommunicationDevice)
                {
                    if ((instance.CurCommDeviceA as CommunicationDevice).Index == instance.ItemsA.Count - 1)
                    {

                        instance.MoveDownEnable = false;
                    }
                    else
                    {
                        instance.MoveDownEnable = true;
                    }
                    if ((instance.CurCommDeviceA as CommunicationDevice).Index == 0)
                    {
                        instance.MoveUpEnable = false;
                    }
                    else
                    {
                        instance.MoveUpEnable = true;
                    }
                }
                else if (instance.CurCommDeviceA is CommunicationAddress)
                {
                    if ((instance.CurCommDeviceA as CommunicationAddress).Index == ((instance.CurCommDeviceA as CommunicationAddress).Parent as CommunicationDevice).CurAddressCount - 1)
                    {
                        instance.MoveDownEnable = false;
                    }
                    else
                    {
                        instance.MoveDownEnable = true;
                    }
                    if ((instance.CurCommDeviceA as CommunicationAddress).Index == 0)
                    {
                        instance.MoveUpEnable = false;
                    }
                    else
                    {
                        instance.MoveUpEnable = true;
                    }
                }
            }
            // Both notifications are raised even when nothing is selected; in that case the flags
            // keep their previous values.
            OnPropertyChanged("MoveUpEnable");
            OnPropertyChanged("MoveDownEnable");
        }

        /// <summary>
        /// Turns both move flags off and notifies, since their setters raise nothing.
        /// </summary>
        public void DisableMove()
        {

            instance.MoveUpEnable = false;
            instance.MoveDownEnable = false;
            OnPropertyChanged("MoveUpEnable");
            OnPropertyChanged("MoveDownEnable");
        }

        /// <summary>
        /// remove a device
        /// </summary>
        private int RemoveDevice()
        {
            // Returns 0 when nothing is selected and -1 when the SDK refuses the delete. The local
            // list changes only after GW_DeleteModule succeeds.
            if (CurCommDeviceA == null) return 0;

            int iRet = GatewaySdkManager.Instance.GW_DeleteModule((CurCommDeviceA as CommunicationDevice).nNodeID);
            if (iRet != 0)
            {
                return -1;
            }
            bool hasAddress = (CurCommDeviceA as CommunicationDevice).EnumEntrysA.Count > 0;
            // Heartbeat bindings are dropped by the device's display name while the selection
            // still points at the device, before it leaves the list.
            Instance.UpdataHeartBind((instance.CurCommDeviceA as CommunicationDevice).DisplayNameA, true,null,null,true);
            // Unless the list becomes empty, the selection still holds the removed device
            // afterwards; DeleteDeviceCmdExecute picks the replacement.
            ItemsA.Remove(instance.CurCommDeviceA);
            //移除后要更新Index， 影响移动按钮的enable
            for (int i = 0; i < ItemsA.Count; i++)
            {
                (ItemsA[i] as CommunicationDevice).Index = i;
            }
            // With no devices left, the selection is cleared, which also disables both move
            // buttons.
            if (ItemsA.Count == 0) instance.CurCommDeviceA = null;
            return 0;
        }



        /// <summary>
        /// Gets or sets a value indicating whether this instance is hexadecimal show.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is hexadecimal show; otherwise, <c>false</c>.
        /// </value>
        public bool IsHexShow
        {
            get
            {
                return isHexShow;
            }
            set
            {
                // Only the currently selected device or address reformats its received text when
                // the display mode changes.
                if (isHexShow != value)
                {
                    isHexShow = value;
                    OnPropertyChanged("IsHexShow");
                    //显示格式触发后台方法
                    UpdateShowText();
                }
            }
        }

        /// <summary>
        /// Determines whether need to check
        /// </summary>
        bool isDoChecked = true;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is hexadecimal send.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is hexadecimal send; otherwise, <c>false</c>.
        /// </value>
        public bool IsHexSend
        {
            get
            {
                return isHexSend;
            }
            set
            {
                if (isHexSend != value)
                {
                    isHexSend = value;

                    OnPropertyChanged("IsHexSend");

                    // Switching mode converts SendText in place, so the box holds text in the form
                    // the flag names.
                    UpdateSendText(isHexSend);
                }
            }
        }


        /// <summary>
        /// updates the send text.
        /// </summary>
        /// <param name="bcheck">if set to <c>true</c> [bcheck].</param>
        private void UpdateSendText(bool bcheck)
        {
            // true converts the typed text to its hex string form, and false converts hex back to
            // text. Turning hex off while the box holds invalid hex shows an error and puts
            // IsHexSend back to true.
            if (bcheck)     //转字符串
            {
                // isDoChecked is false only during that revert, so re-entering with true does not
                // encode text that is already hex.
                if (isDoChecked)
                {
                    string text = this.SendText;
                    this.SendText = CommonTool.StrToHexStr(text);
                }

            }
            else
            {
 
                string strData = this.SendText;
                if (!CommonTool.CheckHexStr(strData))
                {
                    DorderixMessageBox.Show("Lang_InfoTips", "Lang_StringHexErr", MessageButtons.Normal, MessageIcons.Error); 
                    isDoChecked = false;
                    // Re-enters the IsHexSend setter. isHexSend is false at this point, so the
                    // setter stores true, raises IsHexSend and calls UpdateSendText(true), which
                    // skips the conversion because isDoChecked is false. The box ends up checked
                    // with its text unchanged.
                    IsHexSend = true;
                    isDoChecked = true; 
                    return;
                }
                // Reached only when the text is valid hex, so the decode works on checked input.
                this.SendText = CommonTool.HexStrToStr(strData);
            }
        }

        /// <summary>
        /// Updates the show text.
        /// </summary>
        private void UpdateShowText()
        {
            // The device test comes first, as elsewhere in this class; an address is told only
            // when the selection is not a device.
            CommunicationDevice dev = CurCommDeviceA as CommunicationDevice;
            if (dev != null)
            {
                dev.ShowTypeChanged(IsHexShow); 
            }
            else
            {
                CommunicationAddress address = CurCommDeviceA as CommunicationAddress;
                if (address != null)
                {
                    address.ShowTypeChanged(IsHexShow);
                  
                }
            }
        }

        public  void ExcuteConnect(int nModuleId, bool isConnect)
        {
            // Sets the connection flag of the device with that node id; an unknown id is ignored.
            object device = Instance.ItemsA.FirstOrDefault(x => (x as CommunicationDevice).nNodeID == nModuleId);
            if (device == null)
            {
                return;
            }
            (device as CommunicationDevice).IsConnected = isConnect;
        }

        /// <summary>
        ///  Add the loaded module from a asychronous thread
        /// </summary>
        public void LoadModule(GW_PF_MODULE_INFO[] moduleInfoList)
        {
            // Devices are loaded first, so in remote mode the serial mode is read after the list
            // has been built.
            AddModule(moduleInfoList);


            if (IsRemoteMode)
            {
                GetSerialMode();
            }
        }

        /// <summary>
        /// Gets the serial mode.
        /// </summary>
        private void GetSerialMode()
        {
            string mode = "";
            if (GatewaySdkManager.Instance.GW_GetSvcSerialMode(ref mode) == 0)
            {
                LogHelper.objLog.Info("GetSerialMode mode:" + mode);
                // Written to the field rather than through SelectSerialType, so the mode the SDK
                // just reported is not sent back to it. The notification updates the selector.
                selectSerialType = mode;
                OnPropertyChanged("SelectSerialType");
            }
        }

        /// <summary>
        /// Add the loaded module from a asychronous thread
        /// </summary>
        public void AddModule(GW_PF_MODULE_INFO[] moduleInfoList)
        {
            // Null or empty input adds nothing and leaves the selection unchanged.
            if (moduleInfoList == null || moduleInfoList.Length == 0)
            {
                return;
            }

            // One parameter buffer with GW_MAX_PARAM_NUM slots is allocated once and reused for
            // each module; nParamNum says how many entries the latest call filled.
            PARAM_VALUE_INFO_LIST paramList = new PARAM_VALUE_INFO_LIST();
            paramList.stModuleParam = new GW_PF_PARAM_VALUE_INFO[GW_MAX_PARAM_NUM];
            for (int i = 0; i < moduleInfoList.Length; i++)
            {
                // -1 as the last argument asks for the module's own parameters rather than an
                // address's. A nonzero return skips that module without a message.
                int iRet = GatewaySdkManager.Instance.GW_GetAllModuleParam((uint)moduleInfoList[i].nModuleID, ref paramList, -1);
                if (iRet == 0)
                {
                    // Names arrive as UTF-8 byte arrays and are decoded before use.
                    string moduleName = StringUtil.UTF8GetString(moduleInfoList[i].pModuleName);
                    string displayName = StringUtil.UTF8GetString(moduleInfoList[i].pModuleDisplayName);
                    AddNewItems(moduleInfoList[i].nModuleID, moduleName, displayName, paramList);
                }
            }
            if (Instance.ItemsA.Count > 0)
            {
                // After loading, the first device becomes the selection and is highlighted, which
                // also sets the move flags.
                CurCommDeviceA = Instance.ItemsA[0];
                (CurCommDeviceA as CommunicationDevice).IsSelected = true;
            }
        }

        public void AddNewItems(int ModuleID, string moduleName, string displayName, PARAM_VALUE_INFO_LIST paramList)
        {
            // Builds one device from its parameter table and SDK values, appends it on the UI
            // thread, then sets up its address block and addresses. A module whose algorithm table
            // is missing is reported and not added.
            string xaml = GetModuleAlgoPath(moduleName, false); //模块页面
            if (string.IsNullOrEmpty(xaml))
            {
                DorderixMessageBox.Show("Lang_InfoTips", AppLocalizationService.GetLang("模块不存在"), MessageButtons.Normal, MessageIcons.Error);
                return;
            }

            bool isHasAddress = false; //是否有地址
            // The address parameter file decides whether the device supports addresses; it is
            // looked up with the same two-folder order as GetModuleAlgoPath.
            string Addressesxaml = strDllName + "\\Module\\" + moduleName + "\\" + moduleName + "AddressParam.xml";

            if (!File.Exists(Addressesxaml))   //dbug模式下沿用以前的模块路径
            {
                Addressesxaml = strDllName + "\\GateWay\\Module\\" + moduleName + "\\" + moduleName + "AddressParam.xml";
            }
            isHasAddress = File.Exists(Addressesxaml);
            ADDRESS_INFO[] addressInfoList = null;
            if (isHasAddress)
            {
                //获取通信模块地址
                int iRet = GatewaySdkManager.Instance.GetAllAddressInfo(ModuleID, ref addressInfoList);
                // A failed address query is treated like a module with no addresses.
                if (iRet != 0)
                {
                    addressInfoList = null;
                }
            }

            // IsAddAddress records whether the address file exists.
            CommunicationDevice device = new CommunicationDevice() { ModuleName = moduleName, Name = displayName, AlgorithmItems = AlgorithmTabRoot.GetInstance(xaml), IsAddAddress = isHasAddress };
            device.nNodeID = ModuleID;
            for (int i = 0; i < paramList.nParamNum; i++)
            {
                string key = StringUtil.UTF8GetString(paramList.stModuleParam[i].strParamName);
                string value = StringUtil.UTF8GetString(paramList.stModuleParam[i].strParamValue);

                // ConnectState comes from the same parameter list and is compared against "true"
                // in any letter case.
                if (key == "ConnectState")
                {
                    device.IsConnected = (value.ToLower() == "true" ? true : false);
                }

                // Each value is written into the node of the same name found through
                // AlgorithmTabRoot.instance. Empty values, and names with no matching
                // NameValueItem, are skipped.
                NameValueItem param = AlgorithmTabRoot.instance.FindBaseNodeByName(key) as NameValueItem;
                if (param != null && !string.IsNullOrEmpty(value))
                {
                    param.Value = value;
                    //设置参数值单位
                    if (key != "Communicationmode")
                    {
                        // Every other parameter gets its unit set; Communicationmode instead has
                        // OldValue set to "0".
                        param.SetParamUnit();
                    }
                    else
                    {
                        param.OldValue = "0";
                    }
                }
            }
            // Dispatcher.Invoke runs the add on the UI thread and waits for it to finish, so the
            // Index computed next already counts this device.
            CurrentUIHelper.Instance.GetDispatcher.Invoke(new Action(() =>
            {
                Instance.Items.Add(device);
            }));
            device.Index = Instance.ItemsA.Count - 1;

            bool isNewModule = false;
            //判断是否是新拉入的模块
            string strAddr = "";
            // HeadAddress read from the SDK decides whether the module is new: a negative value or
            // 55533 counts as new and resets the head to 0, and any other value is kept as the
            // head.
            int iRet2 = GatewaySdkManager.Instance.GW_GetModuleParam(device.nNodeID, "HeadAddress", ref strAddr);
            if (iRet2 == 0)
            {
                if (device.addressDataSet != null)
                {
                    if (int.Parse(strAddr) < 0 || int.Parse(strAddr) == 55533)
                    {
                        device.addressDataSet.HeadAddress = 0;
                        isNewModule = true;
                    }
                    else
                    {
                        device.addressDataSet.HeadAddress = int.Parse(strAddr);
                    }
                }
            }

            string RegisterNum = "";
            // RegisterNum is kept only when positive; otherwise addressDataSet keeps its existing
            // value.
            iRet2 = GatewaySdkManager.Instance.GW_GetModuleParam(device.nNodeID, "RegisterNum", ref RegisterNum);
            if (iRet2 == 0)
            {
                if (device.addressDataSet != null && int.Parse(RegisterNum) > 0)
                {
                    device.addressDataSet.RegisterNum = int.Parse(RegisterNum);
                }
            }

            // Start values for the scan in GetHeardAddress: any register address below 100000
            // replaces the minimum, and any end above 0 replaces the maximum.
            int minAddress = 100000;//最小地址
            int maxAddress = 0;
            if (addressInfoList != null && addressInfoList.Length > 0)
            {
                //根据给的地址，重新计算块头地址与块大小
                if (isNewModule)
                {
                    if (device.addressDataSet != null)
                    {
                        GetHeardAddress(device.nNodeID, addressInfoList, ref minAddress, ref maxAddress);
                        // For a new module, the head is rounded down to a multiple of 10 and
                        // RegisterNum covers whole rows of 10 up to the highest end, with 50 as
                        // the least. Example: addresses 23 (5 registers) and 41 (4 registers) give
                        // min 23 and max 45, so the head is 20 and ((45 - 20) / 10 + 1) * 10 = 30,
                        // raised to 50. With max 120 the same formula gives 110.
                        device.addressDataSet.HeadAddress = minAddress - minAddress % 10;
                        device.addressDataSet.RegisterNum = ((maxAddress - device.addressDataSet.HeadAddress) / 10 + 1) * 10 > 50 ? ((maxAddress - device.addressDataSet.HeadAddress) / 10 + 1) * 10 : 50;
                        // The computed block is written to the SDK as the module's HeadAddress and
                        // RegisterNum.
                        GatewaySdkManager.Instance.GW_SetModuleParam(device.nNodeID, "HeadAddress", device.addressDataSet.HeadAddress.ToString());
                        GatewaySdkManager.Instance.GW_SetModuleParam(device.nNodeID, "RegisterNum", device.addressDataSet.RegisterNum.ToString());
                    }
                }
                // Addresses are added first, and InitAssociatedDic runs only after they exist.
                AddAddress(device.nNodeID, moduleName, addressInfoList);

                device.InitAssociatedDic();
            }
            else
            {
                if (isHasAddress)
                {
                    if (isNewModule)
                    {
                        if (device.addressDataSet != null)
                        {
                            // A new module that supports addresses but has none yet starts with a
                            // block of 50 registers at head 0.
                            device.addressDataSet.RegisterNum = 50;
                            device.addressDataSet.HeadAddress = 0;
                        }
                    }
                }
            }
            if (isHasAddress)
            {
                // isNewModule is passed as SetPlcParamEvent's old flag, so only a new module has
                // the head and register values written into its parameter tree.
                SetPlcParamEvent(device.AlgorithmItems, isNewModule, device.addressDataSet.HeadAddress, device.addressDataSet.RegisterNum);
            }
            // The SDK manager's ParamSeted flag is cleared once this device is built.
            GatewaySdkManager.Instance.ParamSeted = false;

        }

        /// <summary>
        /// Scans each address's own parameters for its start (SoftElementAddress or
        /// RegisterAddress) and length (SoftElementNum or RegisterNum). minAddress is lowered to
        /// the lowest start and maxAddress raised to the highest start + length; addresses whose
        /// parameter read fails are skipped.
        /// </summary>
        private void GetHeardAddress(int nModuleId, ADDRESS_INFO[] addressInfoList, ref int minAddress, ref int maxAddress)
        {
            //参数
            PARAM_VALUE_INFO_LIST paramList = new PARAM_VALUE_INFO_LIST();
            paramList.stModuleParam = new GW_PF_PARAM_VALUE_INFO[GW_MAX_PARAM_NUM];
            for (int i = 0; i < addressInfoList.Length; i++)
            {
                //根据通信模块返回的地址数组，获取相应的参数
                int iRet = GatewaySdkManager.Instance.GW_GetAllModuleParam((uint)nModuleId, ref paramList, addressInfoList[i].nAddressId);
                if (iRet == 0)
                {
                    string softNum = StringUtil.UTF8GetString(paramList.stModuleParam.ToList().Find(p => StringUtil.UTF8GetString(p.strParamName) == "SoftElementNum" || StringUtil.UTF8GetString(p.strParamName) == "RegisterNum").strParamValue);
                    string softAddr = StringUtil.UTF8GetString(paramList.stModuleParam.ToList().Find(p => StringUtil.UTF8GetString(p.strParamName) == "SoftElementAddress" || StringUtil.UTF8GetString(p.strParamName) == "RegisterAddress").strParamValue);
                    minAddress = minAddress > int.Parse(softAddr) ? int.Parse(softAddr) : minAddress;
                    // maxAddress is an end position, one past the last register: start 41 with
                    // length 4 gives 45.
                    maxAddress = maxAddress > int.Parse(softAddr) + int.Parse(softNum) ? maxAddress : int.Parse(softAddr) + int.Parse(softNum);
                }
            }
        }

        public void AddAddress(int nModuleId, string moduleName, ADDRESS_INFO[] addressInfoList)
        {
            // Reads each address's parameters by its address id and passes them, with the decoded
            // display name, to AddNewAddress. Addresses whose read fails are skipped without a
            // message.
            if (addressInfoList == null)
            {
                return;
            }
            // As in AddModule, one buffer is reused for all addresses.
            PARAM_VALUE_INFO_LIST paramList = new PARAM_VALUE_INFO_LIST();
            paramList.stModuleParam = new GW_PF_PARAM_VALUE_INFO[GW_MAX_PARAM_NUM];
            for (int i = 0; i < addressInfoList.Length; i++)
            {
                //根据通信模块返回的地址数组，获取相应的参数
                int iRet = GatewaySdkManager.Instance.GW_GetAllModuleParam((uint)nModuleId, ref paramList, addressInfoList[i].nAddressId);
                if (iRet == 0)
                {
                    string strDisplayName = StringUtil.UTF8GetString(addressInfoList[i].byDisplayName);

                    AddNewAddress(nModuleId, addressInfoList[i].nAddressId, moduleName, paramList, strDisplayName);

                }
            }
        }

        public void AddNewAddress(int nModuleId, int nAddressId, string moduleName, PARAM_VALUE_INFO_LIST paramList, string strDisplayName)
        {
            //地址
            string xaml = GetModuleAlgoPath(moduleName, true);
            if (string.IsNullOrEmpty(xaml))
            {
                DorderixMessageBox.Show("Lang_InfoTips", AppLocalizationService.GetLang("模块不存在"), MessageButtons.Normal, MessageIcons.Error);
                return;
            }

            CommunicationDevice device = Instance.ItemsA.FirstOrDefault(x => (x as CommunicationDevice).nNodeID == nModuleId) as CommunicationDevice;
            if (device != null)
            {
                CommunicationAddress address = new CommunicationAddress() { Name = strDisplayName, AlgorithmItems = AlgorithmTabRoot.GetInstance(xaml), IsAddAddress = false };
                address.nNodeID = nAddressId;


                int softNum = 0;
                for (int i = 0; i < paramList.nParamNum; i++)
                {
                    string key = StringUtil.UTF8GetString(paramList.stModuleParam[i].strParamName);
                    string value = StringUtil.UTF8GetString(paramList.stModuleParam[i].strParamValue);
                    NameValueItem param = AlgorithmTabRoot.instance.FindBaseNodeByName(key) as NameValueItem;
                    if (param != null && !string.IsNullOrEmpty(value))
                    {
                        param.Value = value;
                    }

                    // The stored length comes from whichever of SoftElementNum, RegisterNum or
                    // DataLen appears last in the list.
                    if (key == "SoftElementNum" || key == "RegisterNum" || key == "DataLen")     //存储软元件长度
                    {
                        softNum = int.Parse(value);
                    }

                }
                // The layout style is recomputed before each address is laid out.
                device.style = device.GetAddressStyle();
                if (device.style == CommunicationDevice.AddressStyle.GRID_STYLE)
                {
                    // In grid style the address's cells are appended to the device's
                    // addressDataSet. This call can switch the device to list style, and the
                    // list-style test below then sees that change.
                    AddressInfo info = ParseToAddressInfo(device, nAddressId, address.DisplayName, paramList);
                }
                CurrentUIHelper.Instance.GetDispatcher.Invoke(new Action(() =>
                {
  
                // EnumEntrysA is changed on the UI thread, and CurAddressNum is set to the new
                // count in the same call.
                device.EnumEntrysA.Add(address);
                    device.CurAddressNum = device.EnumEntrysA.Count;
                    if (device.style == CommunicationDevice.AddressStyle.LIST_STYLE)
                    {
                        AddressObject addressList = new AddressObject();
                        addressList.NameA = address.DisplayName;
                        addressList.nNodeID  = address.nNodeID;
                        // List entries are numbered from 1: the first address gets IndexA 1.
                        addressList.IndexA = device.AddressParams.Count + 1;
                        device.AddressParams.Add(addressList);
                    }
                    }));
                address.Parent = device;
                address.nParentNodeID = device.nNodeID;
                // Index matches the address's position in EnumEntrysA, as moving and
                // UpdateMoveEnable expect.
                address.Index = device.EnumEntrysA.Count - 1;
                // A length of 0 or less leaves SoftElementNum at its existing value.
                if (softNum > 0)
                {
                    address.SoftElementNum = softNum;
                }
                // The bound send and receive items are notified with the default Modify operation.
                UpdateEventBindAddress(device.nNodeID, address.nNodeID);
            }
            else
            {
                DorderixMessageBox.Show("添加地址失败！" + nModuleId.ToString() + moduleName);
            }
        }


        /// <summary>
        /// Returns the first of two candidate table paths that exists, or "" when neither does;
        /// callers treat "" as a missing module. For module X with bIsAddress true, it tries
        /// strDllName\Module\X\XAddressAlgorithmTab.xml, then
        /// strDllName\GateWay\Module\X\XAddressAlgorithmTab.xml.
        /// </summary>
        public string GetModuleAlgoPath(string strModuleName, bool bIsAddress)
        {
            string algRoot = "";

            string algNode = bIsAddress ? "AddressAlgorithmTab.xml" : "AlgorithmTab.xml";

            algRoot = strDllName + "\\Module\\" + strModuleName + "\\" + strModuleName + algNode;

            if (!File.Exists(algRoot))
            {
                algRoot = strDllName + "\\GateWay\\Module\\" + strModuleName + "\\" + strModuleName + algNode; //DebugData
                if (!File.Exists(algRoot))
                {
                    return "";
                }
            }
            return algRoot;

        }

        /// <summary>
        ///  Gets all serial port.
        /// </summary>
        /// <exception cref="System.Exception"></exception>
        public ObservableCollection<object> GetAllSerialPort()
        {
            // Builds the choices for a serial port selector: a leading entry with the localized
            // no-choice text and value 0, then one entry for each port whose name contains COM in
            // any letter case.
            try
            {
                string[] strCom = SerialPort.GetPortNames();
                int len = strCom.Count();
                ObservableCollection<object> ports = new ObservableCollection<object>();

                EnumEntry emptyEntry = new EnumEntry() { DisplayName = strNoChoice, Value = 0 };
                ports.Add(emptyEntry);

                for (int i = 0; i < len; i++)
                {
                    if (strCom[i].ToUpper().Contains("COM"))
                    {
                        // The value is the port name without its first three characters: "COM3"
                        // gives 3 and "COM10" gives 10. A remainder that is not a number throws
                        // and lands in the catch below.
                        EnumEntry entry1 = new EnumEntry() { DisplayName = strCom[i], Value = Convert.ToInt32(strCom[i].Remove(0, 3)) };
                        ports.Add(entry1);
                    }
                }
                return ports;
            }
            catch (Exception ex)
            {
                LogHelper.objLog.Debug(ex.Message);
                // The log entry and the new exception carry only the message; the original
                // exception's type and stack trace are not passed on.
                throw new Exception(ex.Message);
            }
        }

        public void UpdateEventBindAddress(int deviceIndex, int addressIndex, string changeName = null, CommDeviceOperate deviceOperate = CommDeviceOperate.Modify)
        {
            // Callers here pass node ids, not list positions, as deviceIndex and addressIndex,
            // with 0 for the address when the device itself is meant. The receive and send item
            // managers are updated before the UpdateCommDeviceDlg listeners are told.
            ReceiveDataItemMgr.Instance.ChangeBindDeviceAddress(deviceIndex, addressIndex, deviceOperate,  changeName);
            SendDataItemMgr.Instance.ChangeBindDeviceAddress(deviceIndex, addressIndex, deviceOperate,  changeName);
           
            UpdateCommDeviceDlg?.Invoke(deviceIndex, addressIndex, deviceOperate);
        }

        /// <summary>
        /// update all the the scene heart beat data
        /// </summary>
        /// <param name="displayNameA"></param>
        /// <param name="isDelete"></param>
        /// <param name="changeName"></param>
        /// <param name="parentDisplayNameA"></param>
        /// <param name="hasAddress"></param>
        public void UpdataHeartBind(string displayNameA, bool isDelete, string changeName = null, string parentDisplayNameA = null, bool hasAddress = false)
        {
            // Without a parent name, the device's heartbeat bindings are changed; with one, the
            // bindings of the address under that parent are changed.
            if (parentDisplayNameA == null)
            {
                //更新通信设备绑定心跳包信息
                HeartBeatMgr.Instance.ChangeBindDevice(displayNameA, isDelete, changeName, hasAddress);
            }
            else
            {
                //更新通信地址绑定心跳包信息
                HeartBeatMgr.Instance.ChangeBindAddress(parentDisplayNameA, displayNameA, isDelete, changeName);
            }
        }

        public void UpdateClientStatus(object clientInfo)
        {
            // Parses a string of the form id#name;name;... and replaces the client list of the
            // device with that node id. Example: "7#a;b" gives device 7 two entries, a with node
            // id and Index 1 and b with 2. A non-string argument, a non-numeric id or any other
            // exception is logged and ignored.
            try
            {
                if (clientInfo == null)
                {
                    return;
                }
                string strClients = (string)clientInfo;

                if (string.IsNullOrEmpty(strClients) || !strClients.Contains("#"))
                {
                    return;
                }
                // Only the first # splits the id from the names, so any later # stays inside the
                // names.
                string stateInfos = strClients.Substring(strClients.IndexOf("#") + 1);
                int deviceId = int.Parse(strClients.Substring(0, strClients.IndexOf("#")));

                object obj = Instance.ItemsA.FirstOrDefault(x => (x as CommunicationDevice).nNodeID == deviceId);

                if (obj is CommunicationDevice)
                {
                    CommunicationDevice device = obj as CommunicationDevice;

                    // An empty name part clears an existing list on the UI thread, and does
                    // nothing when the list is already empty.
                    if (string.IsNullOrEmpty(stateInfos) && device.AddressDeviceList.Count > 0)
                    {
                        CurrentUIHelper.Instance.GetDispatcher.Invoke(new Action(() =>
                        {
                    device.AddressDeviceList.Clear();
                        }));
                        return;
                    }
                    else if (string.IsNullOrEmpty(stateInfos) && device.AddressDeviceList.Count == 0)
                    {
                        return;
                    }

                    string[] infos = stateInfos.Split(';');
                    if (infos == null)
                    {
                        return;
                    }

                    // Entries are collected in a temporary collection off the UI thread, which
                    // then replaces the device's list in one assignment on the UI thread.
                    ObservableCollection<CommunicationAddress> tmpList = new ObservableCollection<CommunicationAddress>();

                    for (int i = 0; i < infos.Length; i++)
                    {
                        // Empty segments are skipped but still use up a number: "7#a;;b" gives a
                        // the id 1 and b the id 3.
                        if (string.IsNullOrEmpty(infos[i]))
                        {
                            continue;
                        }
                        CommunicationAddress address = new CommunicationAddress() { Name = infos[i], IsAddAddress = false, IsEnabled = false };
                        address.nNodeID = i + 1;
                        tmpList.Add(address);
                        address.Parent = device;
                        address.nParentNodeID = device.nNodeID;
                        address.Index = i + 1;
                    }
                    CurrentUIHelper.Instance.GetDispatcher.Invoke(new Action(() =>
                    {
                    device.AddressDeviceList = tmpList;
                    }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.objLog.Error("UpdateClientStatus is error," + ex.ToString());
            }
        }

        public AddressInfo ParseToAddressInfo(CommunicationDevice device, int nAddressId, string displayName, PARAM_VALUE_INFO_LIST paramList)
        {
            // Turns one address's parameters into grid cells. The device block starting at
            // HeadAddress is laid out in rows of 10 registers, so an address sits at column (start
            // - head) % 10 of row (start - head) / 10. Example: head 20 and an address at 43 with
            // 15 registers gives column 3, row 2 and a span of two rows.
            AddressInfo info = new AddressInfo();
            info.AddressId = nAddressId;
            info.AddressName = displayName;
            info.AddressToolTips = displayName;

            for (int i = 0; i < paramList.nParamNum; i++)
            {
                string key = StringUtil.UTF8GetString(paramList.stModuleParam[i].strParamName);
                string value = StringUtil.UTF8GetString(paramList.stModuleParam[i].strParamValue);


                if (key == "PollEnable")     //存储区域类型
                {
                    // When a PollEnable parameter is present, the address type is the device's
                    // GetAddressColor result for this id.
                    info.AddressType = device.GetAddressColor(nAddressId);
                }
                else if (key == "SoftElementNum" || key == "RegisterNum")     //存储软元件长度
                {
                    info.AddressNum = int.Parse(value);

                }
                else if (key == "SoftElementAddress" || key == "RegisterAddress")   //存储软元件地址
                {
                    int curAddress = int.Parse(value);
                    int headAddress = device.addressDataSet.HeadAddress;
                    info.AddressIndex = (curAddress - headAddress) % 10;
                    info.AddressRow = (curAddress - headAddress) / 10;
                    info.RegisterAddress = curAddress;
                }
            }

            // The device block is widened first if this address falls outside it, which also
            // recomputes column and row against the new head.
            CheckGridAddress(device, info);

            // Rows spanned, rounded up: column 3 with 15 registers gives (3 + 15 + 9) / 10 = 2.
            info.AddressRowSpan = (info.AddressIndex + info.AddressNum + 9) / 10;

            //如果存储软元件地址和长度都不设定,采用列表模式
            if (info.AddressNum < 0 && info.RegisterAddress < 0)
            {
                // When both length and start are negative, a fixed list layout is used instead:
                // two blocks of five per row, with odd ids on the left. Example: id 3 gets column
                // 0, row 1, register 10; id 4 gets column 5, row 1, register 15.
                info.AddressIndex = nAddressId % 2 == 0 ? 5 : 0;
                info.AddressRow = (nAddressId - 1) / 2;
                info.AddressNum = 5;
                info.RegisterAddress = (nAddressId - 1) * 5;
                info.AddressRowSpan = 1;
                // This switches the whole device to list style, not only this address.
                device.style = CommunicationDevice.AddressStyle.LIST_STYLE;
            }

            if (device.addressDataSet != null)
            {
                if (device.addressDataSet.AddressList == null)
                {
                    device.addressDataSet.AddressList = new List<AddressInfo>();
                }
                device.addressDataSet.AddressList.Add(info);

                //跨行重新分割地址块
                if (info.AddressRowSpan != 1)
                {
                    // Splitting runs before AddressNum is trimmed because SplitAddressInfo needs
                    // the full length. Afterwards the first cell keeps only the 10 - column
                    // registers of its own row, 7 in the example above.
                    SplitAddressInfo(device, info);

                    info.AddressNum = 10 - info.AddressIndex;
                    info.AddressCurrentRow = 0;
                }
            }

            return info;
        }

        private void SetNameValueItemValue(AlgorithmTabRoot AlgorithmItems, string paramName, string paramValue)
        {
            // Missing nodes and empty values leave the tree untouched.
            NameValueItem param = AlgorithmItems.FindBaseNodeByName(paramName) as NameValueItem;
            if (param != null && !string.IsNullOrEmpty(paramValue))
            {
                param.Value = paramValue;
            }
        }

        /// <summary>
        /// Checks the grid address.
        /// </summary>

        private void CheckGridAddress(CommunicationDevice device, AddressInfo info)
        {
            // The device block runs from head up to head + RegisterNum, end excluded. An address
            // starting below it or ending past it widens the block, which is then stored in the
            // SDK and in the device's parameter tree. Example: head 20 with 50 registers covers 20
            // to 70; an address at 65 with 10 registers ends at 75, so RegisterNum becomes 55 and
            // the head stays 20.
            int Address = device.addressDataSet.HeadAddress;
            int Num = device.addressDataSet.RegisterNum;

            int curMinAddress = Address;
            int curMaxAddress = curMinAddress + Num;

            int tmpMinAddress = info.RegisterAddress;
            int tmpMaxAddress = tmpMinAddress + info.AddressNum;

            if (info.RegisterAddress < curMinAddress || tmpMaxAddress > curMaxAddress)
            {
                device.addressDataSet.HeadAddress = info.RegisterAddress < curMinAddress ? info.RegisterAddress : curMinAddress;
                // When the end overflows, RegisterNum is extended from the head to this
                // address's end, so the block covers both ranges.
                device.addressDataSet.RegisterNum = tmpMaxAddress > curMaxAddress ? tmpMaxAddress - device.addressDataSet.HeadAddress : device.addressDataSet.RegisterNum;

                GatewaySdkManager.Instance.GW_SetModuleParam(device.nNodeID, "HeadAddress", device.addressDataSet.HeadAddress.ToString());
                GatewaySdkManager.Instance.GW_SetModuleParam(device.nNodeID, "RegisterNum", device.addressDataSet.RegisterNum.ToString());

                int headAddress = device.addressDataSet.HeadAddress;

                // Column and row are recomputed against the possibly lowered head: 65 - 20 = 45
                // gives column 5, row 4.
                info.AddressIndex = (info.RegisterAddress - headAddress) % 10;
                info.AddressRow = (info.RegisterAddress - headAddress) / 10;
                SetNameValueItemValue(device.AlgorithmItems, "HeadAddress", device.addressDataSet.HeadAddress.ToString());
                SetNameValueItemValue(device.AlgorithmItems, "RegisterNum", device.addressDataSet.RegisterNum.ToString());
            }
        }

        /// <summary>
        /// Splits the address information.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="info">The information.</param>
        public void SplitAddressInfo(CommunicationDevice device, AddressInfo info)
        {
            // Adds one continuation cell for each extra row. Each starts in column 0 and takes up
            // to 10 registers until the address's length is used up. Example: column 8 with 15
            // registers spans (8 + 15 + 9) / 10 = 3 rows: the first row holds 2, then a row of 10
            // and a row of 3.
            int rowSpan = (info.AddressIndex + info.AddressNum + 9) / 10;

            int curAddressRow = info.AddressRow;
            int curCurrentRow = info.AddressCurrentRow;

            int curNum = 10 - info.AddressIndex;
            // The pre-decrement makes the loop run rowSpan - 1 times, once for each row after the
            // first.
            while (--rowSpan > 0)
            {
                AddressInfo tmpInfo = new AddressInfo()
                {
                    AddressId = info.AddressId,
                    AddressIndex = 0,
                    AddressName = "",
                    AddressToolTips = info.AddressToolTips,
                    AddressRow = ++curAddressRow,
                    AddressCurrentRow = ++curCurrentRow,
                    AddressRowSpan = info.AddressRowSpan,
                    AddressType = info.AddressType,
                    AddressNum = info.AddressNum - curNum >= 10 ? 10 : info.AddressNum - curNum
                };
                device.addressDataSet.AddressList.Add(tmpInfo);
                // curNum counts the registers placed so far, so each new row takes the remainder,
                // capped at 10.
                curNum += tmpInfo.AddressNum;
            }
        }

        internal void SetPlcParamEvent(AlgorithmTabRoot root, bool old, int head, int register)
        {
            // Hooks the PLC address category of a device's tree, so HeadAddress and RegisterNum
            // edits go to the selected device. When old is true (callers pass whether the module
            // is new), the given head and register values are written into those items first. It
            // also sets the address panel's height and grid or list style, and hooks the
            // Communicationmode selector.
            if (root != null)
            {
                // Without a "Tab_PLCAddress" category in the first tab nothing is hooked, not even
                // the communication mode.
                Category category = (root.TabsA?[0] as Tab).CategorysA?.FirstOrDefault(x => (x as Category).NameA == "Tab_PLCAddress") as Category;
                if (category == null)
                {
                    return;
                }
                Integer hValue = null;
                Integer rValue = null;
                AddressDataSetBase gridDataSet = null;
                foreach (var item in category.ItemsA)
                {
                    NameValueItem valueItem = item as NameValueItem;
                    if (valueItem != null)
                    {
                        if (valueItem.Name == "HeadAddress")
                        {
                            if (old)
                            {
                                valueItem.Value = head.ToString();
                            }
                            hValue = valueItem as Integer;
                            // Remove-then-add keeps a single subscription when the same tree is
                            // hooked again.
                            hValue.OnValueChanged -= HeadAddressChanged;
                            hValue.OnValueChanged += HeadAddressChanged;
                        }
                        else if (valueItem.Name == "RegisterNum")
                        {

                            if (old)
                            {
                                valueItem.Value = register.ToString();
                            }
                            rValue = valueItem as Integer;
                            rValue.OnValueChanged -= RegisterNumChanged;
                            // Same single-subscription pattern for RegisterNum.
                            rValue.OnValueChanged += RegisterNumChanged;
                        }
                        else if (valueItem is AddressDataSet)
                        {
                            gridDataSet = valueItem as AddressDataSet;
                            int cn = 0; 
                            Category category1 = (root.TabsA?[0] as Tab).CategorysA?.FirstOrDefault(x => (x as Category).NameA == "Tab_Com Param" || (x as Category).NameA == "通信参数") as Category;
                            foreach (var item2 in category1.ItemsA)
                            {
                                if ((item2 as NameValueItem).CustomVisibleA)
                                    cn++;
                            }

                            // The height shrinks by 35 for every two visible communication
                            // parameters, rounded up. Example: 3 visible items give (4 - 2) * 35 =
                            // 70 plus BaseHeight, and 5 give 35 plus BaseHeight.
                            gridDataSet.AddressHeightA = (4 - (cn + 1) / 2) * 35 + gridDataSet.BaseHeight; 
                            (gridDataSet.AddressDevice as CommunicationDevice).style = CommunicationDevice.AddressStyle.GRID_STYLE;
                        }
                        else if (valueItem is AddressDataSetA)
                        {
                            gridDataSet = valueItem as AddressDataSetA;

                            int cn = 0;
                            Category category1 = (root.TabsA?[0] as Tab).CategorysA?.FirstOrDefault(x => (x as Category).NameA == "Tab_Com Param" || (x as Category).NameA == "通信参数") as Category;
                            foreach (var item2 in category1.ItemsA)
                            {
                                if ((item2 as NameValueItem).CustomVisibleA)
                                    cn++;
                            }

                            // An AddressDataSetA item gets the same height rule but puts the
                            // device in list style instead of grid style.
                            gridDataSet.AddressHeightA = (4 - (cn + 1) / 2) * 35 + gridDataSet.BaseHeight;
                            (gridDataSet.AddressDevice as CommunicationDevice).style = CommunicationDevice.AddressStyle.LIST_STYLE;
                        }
                    }
                }

                // The communication parameter category is looked for under either of its two
                // names.
                Category category2 = (root.TabsA?[0] as Tab).CategorysA?.FirstOrDefault(x => (x as Category).NameA == "Tab_Com Param" || (x as Category).NameA == "通信参数") as Category;
                if (category2 == null)
                {
                    return;
                }
                Enumeration   cmType = null;
                foreach (var item in category2.ItemsA)
                {
                    NameValueItem valueItem = item as NameValueItem;
                    if (valueItem != null)
                    {
                        if (valueItem.Name == "Communicationmode")
                        {
                            cmType = valueItem as Enumeration;
                            cmType.OnSelectChanged -= CommunicationTypeChanged;
                            cmType.OnSelectChanged += CommunicationTypeChanged;
                            // Only the first Communicationmode item is hooked.
                            break;
                        }


                    }
                }
            }

        }


        public void HeadAddressChanged(int value,int oldValue)
        {
            // Forwards to whichever device is selected when the value changes; with no selection
            // the change is ignored.
            if (CommunicationDeviceMgr.Instance.CurCommDeviceA == null) return;
            (CommunicationDeviceMgr.Instance.CurCommDevice as CommunicationDevice).HeadAddressChanged(value, oldValue);
        }

        public void RegisterNumChanged(int value, int oldValue)
        {
            // Same forwarding as HeadAddressChanged, for RegisterNum.
            if (CommunicationDeviceMgr.Instance.CurCommDeviceA == null) return;
             (CommunicationDeviceMgr.Instance.CurCommDevice as CommunicationDevice).RegisterNumChanged(value, oldValue);
        }

        public void CommunicationTypeChanged()  
        {
            // Same forwarding, for a change of communication mode.
            if (CommunicationDeviceMgr.Instance.CurCommDeviceA == null) return;
            (CommunicationDeviceMgr.Instance.CurCommDevice as CommunicationDevice).CommunicationTypeChanged();
        }

        /// <summary>
        /// update associated dictionary info alive the type.
        /// </summary>
        /// <param name="keyId">the new associated address id.</param>
        /// <param name="oldKeyId">the old associated  address id.</param>
        /// <param name="id"></param>
        /// <param name="type"></param>
        public void UpdateAssociationDic(int keyId, int oldKeyId, int id, AssociateDicType type)
        {
            // The selected device's AssociationDic maps an address id to the ids associated with
            // it, and type picks how id is added, removed or moved. Non-positive ids, and a
            // selection that is not a device, are ignored.
            if (id <= 0)
            {
                return;
            }
            if (CurCommDevice == null)
            {
                return;
            }
            CommunicationDevice dev = CurCommDevice as CommunicationDevice;
            if (dev == null)
            {
                return;
            }
            if (type == AssociateDicType.AddAdr)
            {
                // AddAdr starts id with an empty list, replacing any existing one, then lists id
                // under keyId when keyId is already a key. An unknown keyId only gets an empty
                // entry of its own.
                if (dev.AssociationDic.Keys.Contains(id))
                    dev.AssociationDic.Remove(id);

                dev.AssociationDic.Add(id, new List<int>());
                if (keyId > 0)
                {
                    if (dev.AssociationDic.Keys.Contains(keyId))
                    {
                        if (!dev.AssociationDic[keyId].Contains(id))
                        {
                            dev.AssociationDic[keyId].Add(id);
                        }
                    }
                    else
                    {
                        dev.AssociationDic.Add(keyId, new List<int>());
                    }
                }
            }
            else if (type == AssociateDicType.DeleteAdr)
            {
                if (dev.AssociationDic.Keys.Contains(id))
                {
                    // DeleteAdr first sets the addresses associated with id to type 0, then drops
                    // id from oldKeyId's list and removes id's own entry.
                    UpdateAddressType(dev.AssociationDic[id], 0);
                }
                if (oldKeyId > 0 && dev.AssociationDic.Keys.Contains(oldKeyId) && dev.AssociationDic[oldKeyId].Contains(id))
                {
                    dev.AssociationDic[oldKeyId].Remove(id);
                }
                
                if (dev.AssociationDic.Keys.Contains(id))
                {
                    dev.AssociationDic.Remove(id);
                }
            }
            else if (type == AssociateDicType.PollChange)
            {
            }
            else if (type == AssociateDicType.AssociateChange)
            {
                // AssociateChange moves id from oldKeyId's list to keyId's list, each step only
                // where that key exists. Example: {1: [3], 2: []} with keyId 2, oldKeyId 1 and id
                // 3 becomes {1: [], 2: [3]}.
                if (dev.AssociationDic.Keys.Contains(oldKeyId))
                {
                    if (dev.AssociationDic[oldKeyId].Contains(id))
                    {
                        dev.AssociationDic[oldKeyId].Remove(id);
                    }
                }
                if (dev.AssociationDic.Keys.Contains(keyId))
                {
                    if (!dev.AssociationDic[keyId].Contains(id))
                    {
                        dev.AssociationDic[keyId].Add(id);
                    }
                }
            }
        }

        private void UpdateAddressType(List<int> addressIdList, int addressType)
        {
            // Passes the ids and type on to the selected device. An empty list, or a selection
            // that is not a device, does nothing.
            if (addressIdList.Count <= 0)
            {
                return;
            }
            if (CurCommDevice == null)
            {
                return;
            }
            CommunicationDevice newDev = CurCommDevice as CommunicationDevice;
            if (newDev != null)
            {
                newDev.UpdateAddressType(addressIdList, addressType);
            }
        }
        
        public  void AfterLoadOperation()
        {
            // For each device whose IsPlcType is false, sets the SDK parameter RefreshClientInfo
            // to "1"; with no devices, nothing is sent.
            if (ItemsA == null || !(ItemsA.Count > 0))
            {
                return;
            }
            List<object> devices = ItemsA.Where(x => (x as CommunicationDevice).IsPlcType == false).ToList<object>();
            if (devices != null)
            {
                foreach (var d in devices)
                {
                    GatewaySdkManager.Instance.GW_SetModuleParam((d as CommunicationDevice).nNodeID, "RefreshClientInfo", "1");
                }
            }
        }


        /// <summary>
        /// Selects the branch that UpdateAssociationDic takes.
        /// </summary>
        public enum AssociateDicType
        {
            AddAdr,
            DeleteAdr,
            PollChange,
            AssociateChange
        }
        public enum PollStatus
        {
            RW,
            Poll,
            Associated
        }


        /// <summary>
        /// Disposes each CommunicationDevice in ItemsA; the list itself keeps its items.
        /// </summary>
        public void Dispose()
        {
            foreach (object device in ItemsA)
            {
                var dev = device as CommunicationDevice;
                if (dev != null)
                {
                    dev.Dispose();  
                }
            }
        }
    }

}
