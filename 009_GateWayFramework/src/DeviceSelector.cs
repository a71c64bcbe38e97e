/*
 * Lets a heartbeat bind to one communication device or to one of its integer channels, and shows
 * that choice as text. The selector finds its owning HeartParams through the parent-node chain and
 * caches it; every bind, relation and value write goes through that object. A click on a drop-down
 * entry first stores the chosen IDs on the heartbeat and then assigns the display text through
 * CurValueA. That setter pushes the IDs with SetBind, swaps the relation on success and resets the
 * heartbeat values to suit the device type. Opening the drop-down rebuilds the entry list, so
 * bound items drop out and newly added devices appear.
 */
using GateWay.Data;
using GateWay.Data.Common;
using Apps.Localization;
using GateWayCommonLib;
using Apps.Log;
using GateWayServer;
using Mvvm.Commands;
using System;
using System.Collections.Generic;
using System.Linq;



namespace GateWayFramework
{
    public class DeviceSelector : NotifyPropertyChangedBaseNode
    {
        /// <summary>
        /// Localized label, looked up once when the selector is created.
        /// </summary>
        public string none = AppLocalizationService.GetLang("无");

        /// <summary>
        /// 类型是string，值刷新显示
        /// </summary>
        public string CurValue = "";
        /// <summary>
        /// 当前选择的设备
        /// </summary>
        private CommunicationDevice curDevice;
        /// <summary>
        /// 当前选择的通道
        /// </summary>
        private CommunicationAddress curAddress;

        /// <summary>
        /// 类型是string，提供get和set方法
        /// </summary>
        public string CurValueA
        {
            get
            {
                return CurValue;
            }
            set
            {
                if (CurValue != value)
                {
                    // SetBind reads CurDeviceID and CurAddressId, so callers must set both on the
                    // heartbeat before assigning this property, as ClickCommandCmdExecute does.
                    int error = SetBind(this.CurrHeartObject.CurDeviceID, this.CurrHeartObject.CurAddressId);
                    if (error == GatewaySdkManager.GW_PF_SUCCESS)
                    {
                        // The relation swap runs only when the bind succeeded. The old text is
                        // removed before CurValue changes, because DeleteRelation is passed the
                        // current value.
                        this.CurrHeartObject.DeleteRelation(this.CurValueA);
                        this.CurValue = value;
                        this.CurrHeartObject.AddRelation(value);
                    }
                    // ResetContent and the assignment below run whether or not the bind succeeded.
                    this.ResetContent();
                    CurValue = value;
                }
                // Raised even when the value did not change.
                this.OnPropertyChanged("CurValueA");
            }
        }

        /// <summary>
        /// 设置设备和通道绑定
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="addressId"></param>
        /// <returns></returns>
        public int SetBind(int deviceId, int addressId)
        {
            // Writes both IDs to the heartbeat, then mirrors them in CurDevice and CurAddress. An
            // ID of zero or below means none: deviceId -1 clears both, while addressId -1 with a
            // valid device keeps only the device.
            int result = 0;
            try
            {
                result = this.CurrHeartObject.SetSingleHeartParam("SelectDeviceID", deviceId.ToString());
                // This call overwrites result, so the SelectAddressID write alone decides which
                // branch runs below.
                result = this.CurrHeartObject.SetSingleHeartParam("SelectAddressID", addressId.ToString());
                if (result == GatewaySdkManager.GW_PF_SUCCESS)
                {
                    if (deviceId > 0)
                    {
                        // The device is found by node ID in the device manager's list.
                        this.CurDevice = CommunicationDeviceMgr.Instance.ItemsA.FirstOrDefault((object p) => (p as CommunicationDevice).nNodeID == deviceId) as CommunicationDevice;
                        if (addressId > 0)
                        {

                            // The channel is searched for only within the device just found.
                            this.CurAddress = CurDevice.EnumEntrysA.FirstOrDefault((CommunicationAddress p) => p.nNodeID == addressId);
                        }
                        else
                        {
                            this.CurAddress = null;
                        }
                    }
                    else
                    {
                        this.CurDevice = null;
                        this.CurAddress = null;
                    }
                }
                else
                {
                    // On failure the text is cleared directly, without going through the setter.
                    this.CurValue = "";
                    this.OnPropertyChanged("CurValueA");
                    this.CurDevice = null;
                    this.CurAddress = null;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and then rethrown to the caller.
                LogHelper.objLog.Error("SetBind is exception," + ex.ToString());
                result = -1;
                throw ex;
            }
            return result;

        }

        /// <summary>
        /// 当前选择的设备
        /// </summary>
        public CommunicationDevice CurDevice
        {
            get
            {
                return this.curDevice;
            }
            set
            {
                // Notifies only when a different object is assigned; assigning the same device
                // again raises nothing.
                if (this.curDevice != value)
                {
                    this.curDevice = value;
                    this.OnPropertyChanged("CurDevice");
                }
            }
        }

        /// <summary>
        /// 当前选择的通道
        /// </summary>
        public CommunicationAddress CurAddress
        {
            get
            {
                return this.curAddress;
            }
            set
            {
                if (this.curAddress != value)
                {
                    this.curAddress = value;
                    this.OnPropertyChanged("CurAddress");
                }
            }
        }

        private bool isDropDownOpen;
        /// <summary>
        /// 下拉框控制
        /// </summary>
        public bool IsDropDownOpen
        {
            get
            {

                return isDropDownOpen;
            }
            set
            {
                if (this.isDropDownOpen != value)
                {
                    this.isDropDownOpen = value;
                    this.OnPropertyChanged("IsDropDownOpen");
                }

            }
        }
        /// <summary>
        /// Cached owner, filled by the first access that finds a HeartParams parent.
        /// </summary>
        private HeartParams heartObject;

        /// <summary>
        /// 当前心跳
        /// </summary>
        public HeartParams CurrHeartObject
        {
            get
            {
                // While no parent is found, this stays null and the lookup repeats on each access.
                if (this.heartObject == null)
                {
                    heartObject = this.GetParentNode<HeartParams>();
                }
                return heartObject;
            }
        }
        /// <summary>
        /// 是否只读
        /// </summary>
        private bool ReadOnly = true;

        /// <summary>
        /// 是否只读提供外部访问
        /// </summary>
        public bool ReadOnlyA
        {
            get { return ReadOnly; }
            // Unlike the other setters here, this one notifies on every assignment, even when the
            // value is unchanged.
            set
            {
                ReadOnly = value;
                OnPropertyChanged("ReadOnlyA");
            }
        }

        /// <summary>
        /// 设备combox中的属性
        /// </summary>
        public System.Object EnumEntrysA
        {

            get
            {
                // A new list is built on every read, so each opening of the drop-down reflects the
                // current devices and bindings.
                List<Object> enumEntrys = new List<object>();
                //当前不为空还能够取到设备列表
                if (this.CurrHeartObject != null)
                {
                    foreach (Object p in CommunicationDeviceMgr.Instance.ItemsA)
                    {
                        CommunicationDevice eachDevice = p as CommunicationDevice;
                        if (eachDevice != null)
                        {
                            bool isEnable = true;
                            // Each entry is a fresh copy carrying the ID, name and module name, so
                            // the channels added below go into the copy's list and not into the
                            // manager's device.
                            CommunicationDevice deviceItem = new CommunicationDevice();
                            deviceItem.nNodeID = eachDevice.nNodeID;
                            deviceItem.Name = eachDevice.Name;
                            deviceItem.ModuleName = eachDevice.ModuleName;
                            // Only integer-type modules expose channels, and channels already in
                            // BindDeviceItems are skipped. Example: a module with three channels,
                            // two of them bound, appears with one channel.
                            if (eachDevice.EnumEntrysA.Count > 0 && HeartBeatMgr.Instance.OnlyInt(deviceItem.ModuleName))//整数型通道的列表，字符型不显示
                            {
                                foreach (CommunicationAddress addressItem in eachDevice.EnumEntrysA)
                                {
                                    if (!HeartBeatMgr.BindDeviceItems.Contains(addressItem.DisplayNameB))
                                    {
                                        deviceItem.EnumEntrysA.Add(addressItem);
                                    }
                                }

                            }
                            //只能是 数值类型通信模块
                            if (HeartBeatMgr.Instance.OnlyInt(deviceItem.ModuleName) && deviceItem.EnumEntrysA.Count == 0)
                            {
                                // An integer-type module with no free channel, for example one
                                // whose three channels are all bound, is left out of the list
                                // entirely.
                                isEnable = false;
                            }
                            // A device whose display name is already bound is also left out; the
                            // non-short-circuit & evaluates both sides.
                            if (!HeartBeatMgr.BindDeviceItems.Contains(deviceItem.DisplayNameA) & isEnable)
                            {

                                enumEntrys.Add(deviceItem);
                            }
                        }
                    }
                }
                // The list is empty when the heartbeat owner cannot be found.
                return enumEntrys;
            }
        }
        /// <summary>
        /// 和SDK交互，修改参数
        /// </summary>
        public void ResetContent()
        {
            // Does nothing when no device is selected. For integer-type modules it keeps numeric
            // heartbeat values and replaces non-numeric ones with defaults. For other modules it
            // always overwrites all three values with text defaults.
            if (this.CurDevice != null && HeartBeatMgr.Instance.OnlyInt(this.CurDevice.ModuleName))
            {
                //单个数据心跳所有参数
                if (CurrHeartObject.HeartTypeA == AppLocalizationService.GetLang("SingleData"))
                {
                    // The heart type is compared with localized names, so the match depends on the
                    // current language strings.
                    if (!CurrHeartObject.IsNumber(CurrHeartObject.HeartStrValue.CurValueA))
                    {
                        CurrHeartObject.HeartStrValue.CurValueA = "0";
                    }
                }
                else if (CurrHeartObject.HeartTypeA == AppLocalizationService.GetLang("MultiData"))
                {
                    // If either value is non-numeric, both are reset to the pair 0 and 1; for
                    // example, "abc" and "5" become "0" and "1".
                    if (!CurrHeartObject.IsNumber(CurrHeartObject.HeartStrValueA.CurValueA) || !CurrHeartObject.IsNumber(CurrHeartObject.HeartStrValueB.CurValueA))
                    {
                        CurrHeartObject.HeartStrValueA.CurValueA = "0";
                        CurrHeartObject.HeartStrValueB.CurValueA = "1";
                    }
                }
            }
            else if (this.CurDevice != null && !(HeartBeatMgr.Instance.OnlyInt(this.CurDevice.ModuleName)))
            {
                // For non-integer modules all three values are overwritten, including values the
                // user has set.
                CurrHeartObject.HeartStrValue.CurValueA = "HeartBeat0";
                CurrHeartObject.HeartStrValueA.CurValueA = "HeartBeat0";
                CurrHeartObject.HeartStrValueB.CurValueA = "HeartBeat1";
            }
        }

        private System.Windows.Input.ICommand _DropDownCommand = null;
        public System.Windows.Input.ICommand DropDownCommand
        {
            get
            {
                // Created on first access and reused after that.
                return _DropDownCommand ?? (_DropDownCommand = new DelegateCommand(DropDownCommandCmdExecute)); //要求它支持泛型，需要来引用Mvvm.Commands 
            }
        }
        private void DropDownCommandCmdExecute()
        {
            // Raising the change makes bindings reread EnumEntrysA, which rebuilds the list.
            this.OnPropertyChanged("EnumEntrysA");//放这个地方及时更新新添加的设备
        }

        private DelegateCommand<ObjectEventArgs> _ClickCommand = null;
        public System.Windows.Input.ICommand ClickCommand
        {
            get
            {
                return _ClickCommand ?? (_ClickCommand = new DelegateCommand<ObjectEventArgs>(ClickCommandCmdExecute)); //要求它支持泛型，需要来引用Mvvm.Commands 
            }
        }
       
        /// <summary>
        /// The clicked entry is a device, a channel, or the heartbeat itself acting as the none
        /// entry; any other parameter only closes the drop-down.
        /// </summary>
        private void ClickCommandCmdExecute(ObjectEventArgs e)
        {
            CommunicationDevice eventDevice = e.Param as CommunicationDevice;
            if (eventDevice != null)
            {
                CurrHeartObject.CurDeviceID = eventDevice.nNodeID;
                // -1 marks no channel, so SetBind clears CurAddress.
                CurrHeartObject.CurAddressId = -1;
                CurValueA = eventDevice.DisplayNameA;
            }
            else
            {
                CommunicationAddress eventAddress = e.Param as CommunicationAddress;
                //心跳绑定通信设备的整数型通道时，通道下没有设备的情况
                if (eventAddress != null)
                {
                    // The device ID is taken from the channel's parent device.
                    CurrHeartObject.CurDeviceID = (eventAddress.Parent as CommunicationDevice).nNodeID;
                    CurrHeartObject.CurAddressId = eventAddress.nNodeID;
                    CurValueA = eventAddress.DisplayNameB;
                }
                else
                {
                    HeartParams eventHeartAddress = e.Param as HeartParams;
                    //心跳绑定通信设备的整数型通道时，显示"无"
                    if (eventHeartAddress != null)
                    {
                        // Setting both IDs to -1 makes SetBind clear the device and the channel.
                        CurrHeartObject.CurDeviceID = -1;
                        CurrHeartObject.CurAddressId = -1;
                        CurValueA = eventHeartAddress.DisplayNameA;
                    }
                }
            }
            // Runs after every click, whatever the entry type.
            IsDropDownOpen = false;
        }
    }
}
