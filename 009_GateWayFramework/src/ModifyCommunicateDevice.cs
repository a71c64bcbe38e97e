/*
 * Backs a rename dialog for the currently selected communication device, or one of its addresses,
 * held in CommunicationDeviceMgr.Instance.CurCommDeviceA. The confirm command validates the typed
 * name and pushes it to the gateway SDK. Only when the SDK succeeds does it update the local
 * object and the places that refer to it by name: event bindings and heartbeat bindings. An
 * invalid name or an SDK failure leaves the window open, while cancel restores the previous name
 * and closes it.
 */
using Apps.Localization;
using GateWayServer;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Mvvm.Commands;
using Mvvm;
using GateWayFramework;
using System.Text;
using GateWay.Data;
using VeldeDor.Controls;

namespace GateWayFramework
{
    public class ModifyCommunicateDevice: NotifyPropertyChangedBaseNode
    {
        private string deviceName;
        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName { get { return deviceName; } set
            {
                if (this.deviceName!=value)
                {
                    // Each change records the value it replaces, so oldName is the name before the
                    // latest edit, not necessarily the one the dialog opened with. For example,
                    // setting "A" and then "AB" leaves oldName as "A".
                    oldName = this.deviceName;
                    this.deviceName = value;
                    OnPropertyChanged("DeviceName");
                }
            }
        }
        private string oldName;
        DelegateCommand<object> _ConfirmOKCommand;
        public ICommand ConfirmOKCommand
        {
            get
            {
                if (_ConfirmOKCommand == null)
                    _ConfirmOKCommand = new DelegateCommand<object>(ConfirmOKExecute);
                return _ConfirmOKCommand;
            }
        }

        /// <summary>
        /// 确认按钮
        /// </summary>
        /// <param name="obj"></param>
        public void ConfirmOKExecute(object obj)
        {
            //判断是否为空
            if (string.IsNullOrEmpty(DeviceName))
            {
                // Restoring through the setter swaps the values: the previous name returns to
                // deviceName, and the rejected empty name becomes oldName.
                DeviceName = oldName;
                DorderixMessageBox.Show(AppLocalizationService.GetLang("In_NonameEmpty"), MessageButtons.Normal, MessageIcons.Warning);
            }
            else if (Encoding.UTF8.GetByteCount(DeviceName)>= 128)//判断是否超过长度
            { 
                // The limit counts UTF-8 bytes, so at most 127 bytes pass. 127 ASCII letters are
                // accepted, but 43 Chinese characters at 3 bytes each (129 bytes) are rejected.
                DeviceName = oldName;
                DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_NameLong"), MessageButtons.Normal, MessageIcons.Warning);
            }
            else
            {
                // A null parameter ends the command only after validation has passed; validation
                // warnings are shown either way.
                if (obj == null)
                {
                    return;
                }
                Window curWindow = obj as Window;
                if (curWindow != null)
                {
                    // If nothing is selected, or the selection is neither a device nor an address,
                    // no rename happens but the window still closes.
                    if (CommunicationDeviceMgr.Instance.CurCommDeviceA!=null)
                    {
                        CommunicationDevice device = CommunicationDeviceMgr.Instance.CurCommDeviceA as CommunicationDevice;
                        if (device!=null)
                        {
                            // The SDK rename comes first. On a non-zero return, the local name is
                            // left unchanged and the window stays open.
                            int ret = GatewaySdkManager.Instance.GW_UpdateModule(device.nNodeID, DeviceName);
                            if (ret!=0)
                            {
                                DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_NameError"), MessageButtons.Normal, MessageIcons.Warning);
                                return;
                            }
                            // Captured before the rename so UpdataHeartBind receives both the old
                            // and the new display name.
                            string  oldDisplayName= device.DisplayNameA;
                            device.Name = DeviceName;
                            device.OnPropertyChanged("DisplayName");
                            //更新绑定输出设备里的通用设备名称 
                            CommunicationDeviceMgr.Instance.UpdateEventBindAddress(device.nNodeID, 0, device.Name, CommDeviceOperate.Modify);
                            //更新绑定至心跳检测连接监测里的通用设备名称
                            CommunicationDeviceMgr.Instance.UpdataHeartBind(oldDisplayName, false, device.DisplayNameA,null,true);
                        }
                        else
                        {
                            CommunicationAddress address = CommunicationDeviceMgr.Instance.CurCommDeviceA as CommunicationAddress;
                            if (address != null)
                            {
                                // An address is renamed through the "AddressName" parameter,
                                // identified by the parent device's node id together with the
                                // address node id.
                                int ret = GatewaySdkManager.Instance.GW_SetModuleParam((address.Parent as CommunicationDevice).nNodeID,
                                    "AddressName",DeviceName, address.nNodeID);
                                if (ret == 0)
                                {
                                    string oldDisplayName = address.DisplayName;
                                    address.Name = DeviceName;
                                    address.OnPropertyChanged("DisplayName");
                                    //list 设备还需要更新地址名
                                    var par = (address.Parent as CommunicationDevice);
                                    // For list-style devices, the AddressObject with the same node
                                    // id in AddressParams also takes the new display name.
                                    if (par.style == CommunicationDevice.AddressStyle.LIST_STYLE)
                                    {
                                        AddressObject addressObject = par.AddressParams.FirstOrDefault(p => p.nNodeID == address.nNodeID);
                                        if (addressObject != null)
                                        {
                                            addressObject.NameA = address.DisplayName;
                                            //修改地址参数
                                        }
                                    }
                                    //更新绑定输出设备里的通用设备名称 
                                    CommunicationDeviceMgr.Instance.UpdateEventBindAddress((address.Parent as CommunicationDevice).nNodeID, address.nNodeID, address.Name, CommDeviceOperate.Modify);
                                    //更新绑定至心跳检测连接监测里的通用设备名称
                                    CommunicationDeviceMgr.Instance.UpdataHeartBind(oldDisplayName, false, address.DisplayNameA, (address.Parent as CommunicationDevice).DisplayName, false);
                                }
                                else
                                {
                                    DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_NameError"), MessageButtons.Normal, MessageIcons.Warning);
                                    return;
                                }

                            }
                        }
                    }

                    // Closes only after a successful rename, or when there was nothing to rename.
                    curWindow.Close();
                }
            }
        }

        DelegateCommand<object> _ConfirmCancelCommand;
        public ICommand ConfirmCancelCommand
        {
            get
            {
                if (_ConfirmCancelCommand == null)
                    _ConfirmCancelCommand = new DelegateCommand<object>(ConfirmCancelExecute);
                return _ConfirmCancelCommand;
            }
        }

        /// <summary>
        /// 取消按钮
        /// </summary>
        /// <param name="obj"></param>
        public void ConfirmCancelExecute(object obj)
        {
            // Restoring oldName undoes at most the latest edit, because oldName is updated on
            // every change.
            if (obj == null)
            {
                return;
            }
            Window curWindow = obj as Window;
            if (curWindow != null)
            {
                DeviceName = oldName;
                curWindow.Close();
            }
        }
    }
}
