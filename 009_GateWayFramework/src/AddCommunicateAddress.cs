/*
 * A view model for a dialog that adds or edits one communication address on the current
 * communication device. The soft-element start address and length live as items in the "Tab_Com
 * Param" or "通信参数" category of the first tab of the bound algorithm template, and the get/set
 * helpers read and write them there. The add and modify commands take those values and hand them
 * to the current CommunicationDevice, which checks them against its address grid and applies them.
 * Renaming an existing address sends the new name to the gateway SDK and, on success, refreshes
 * event bindings, heartbeat bindings and the matching address parameter. Close detaches two
 * value-change handlers from the template and, in modify mode, applies the edit.
 */
using GateWay.Data;
using GateWayServer;
using Apps.Localization;
using GateWay.XmlParser.ParamTab;
using VeldeDor.Controls;
using log4net;
using Mvvm.Commands;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace GateWayFramework
{
    public class AddCommunicateAddress : NotifyPropertyChangedBaseNode
    {
        /// <summary>
        /// Cleared by Close so that ModifyCmdExecute applies the edit without closing a window that
        /// is already closing; once cleared it stays false for this instance.
        /// </summary>
        private bool isClose = true;
        private AlgorithmTabRoot deviceAddressAlgorithmTabItems;

        /// <summary>
        /// Start address and length from before the edit, passed to ModifyAddressInfo as the old
        /// values and written back into the template if the modification fails.
        /// </summary>
        public int oldAddressP { get; set; } = -1;
        public int oldAddressNum { get; set; } = -1;

        private string addressName = "Address";
        public string AddressName
        {
            get
            {
                return addressName;
            }
            set
            {
                // Stays 0 when nothing is sent to the SDK, so the follow-up updates below run only
                // after a real and successful rename.
                int res = 0;
                // -1 means the dialog is adding a new address, so the name is only kept locally
                // until AddCmdExecute uses it.
                if (AddressID != -1)
                {
                    CommunicationAddress address = (CommunicationDeviceMgr.Instance.CurCommDeviceA as CommunicationDevice).EnumEntrysA.FirstOrDefault(p => p.nNodeID == AddressID);

                    if (value != address.Name)
                    {
                        // The old display name is captured before the rename so the heartbeat
                        // binding can still be found under it.
                        string oldHeartAdress = address.DisplayName;
                        address.Name = value;
                        address.OnPropertyChanged("DisplayName");
                        // The module id is the parent device's node id and the address node id
                        // picks the entry; a result of 0 means success, and only then are the
                        // dependent bindings updated.
                        res = GatewaySdkManager.Instance.GW_SetModuleParam((address.Parent as CommunicationDevice).nNodeID, "AddressName", value, address.nNodeID);
                        if (res == 0)
                        {
                            CommunicationDeviceMgr.Instance.UpdateEventBindAddress((address.Parent as CommunicationDevice).nNodeID, address.nNodeID, address.Name, CommDeviceOperate.Modify);

                            CommunicationDeviceMgr.Instance.UpdataHeartBind(oldHeartAdress, false, address.DisplayNameA, (address.Parent as CommunicationDevice).DisplayName, false);

                            // Keeps the device's AddressParams entry for the same node id showing
                            // the new display name.
                            var commonAdr = (CommunicationDeviceMgr.Instance.CurCommDeviceA as CommunicationDevice).AddressParams.FirstOrDefault(p => p.nNodeID == AddressID);
                            if (commonAdr != null)
                            {
                                commonAdr.NameA = address.DisplayName;
                            }
                        }
                    }
                }
                // 保存临时编辑的新地址名称
                this.addressName = value;

                // Raised on every set, including when the value is unchanged.
                OnPropertyChanged("AddressName");
            }
        }

        /// <summary>
        /// -1 while adding; holds the node id of the address being edited, which both the rename
        /// path and ModifyCmdExecute require.
        /// </summary>
        public int AddressID { get; set; } = -1;

        /// <summary>
        /// 软元件地址，通信地址基于此进行偏移
        /// </summary>
        private int softElementAddress = 0;
        /// <summary>
        /// 软元件地址，通信地址基于此进行偏移
        /// </summary>
        public int SoftElementAddress
        {
            get
            {
                return softElementAddress;
            }
            set
            {
                if (softElementAddress != value)
                {
                    softElementAddress = value;
                    OnPropertyChanged("SoftElementAddress");
                }
            }
        }

        private bool isAdd = true;

        /// <summary>
        /// 地址列表为新增地址列表，反之则为目前界面编辑的通信地址列表
        /// </summary>
        public bool IsAdd
        {
            get
            {
                return isAdd;
            }
            set
            {
                if (isAdd != value)
                {
                    isAdd = value;
                    // IsModify is kept as the opposite of IsAdd, so switching a dialog to edit
                    // mode also makes Close apply the modification.
                    if (IsModify != !value)
                    {
                        IsModify = !value;
                    }
                    OnPropertyChanged("IsAdd");
                }
            }
        }

        /// <summary>
        /// 修改的通信地址的算法参数模板绑定数据模型
        /// </summary>
        public AlgorithmTabRoot DeviceAddressAlgorithmTabItems
        {
            get
            {
                return deviceAddressAlgorithmTabItems;
            }
            set
            {
                deviceAddressAlgorithmTabItems = value;
                OnPropertyChanged("DeviceAddressAlgorithmTabItems");
            }
        }
        /// <summary>
        ///  设置软元件地址到模板中
        /// </summary>
        /// <returns></returns>
        public bool SetSoftElementAddress()
        {
            // The first item named SoftElementAddress or RegisterAddress gets the value; values
            // above 65535 are refused, so 70000 returns false and leaves the template unchanged.
            // False is also returned when the category or both items are missing.
            Category softElementAddressCategory = (this.DeviceAddressAlgorithmTabItems.TabsA?[0] as Tab).CategorysA?.FirstOrDefault(x => (x as Category).NameA == "Tab_Com Param" || (x as Category).NameA == "通信参数") as Category;

            if (softElementAddressCategory == null)
            {
                return false;
            }

            foreach (var item in softElementAddressCategory.ItemsA)
            {
                NameValueItem param = item as NameValueItem;
                if (param != null)
                {
                    if (param.Name == "SoftElementAddress")
                    {
                        if (this.SoftElementAddress > ushort.MaxValue)
                        {
                            return false;
                        }

                        (param as Integer).CurValueA = this.SoftElementAddress;
                        return true;
                    }
                    else if(param.Name == "RegisterAddress")
                    {
                        if (this.SoftElementAddress > ushort.MaxValue)
                        {
                            return false;
                        }

                        (param as Integer).CurValueA = this.SoftElementAddress;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 从模板中获取软元件起始地址
        /// </summary>
        /// <returns></returns>
        public int GetSoftElementAddress()
        {
            // Returns the first SoftElementAddress or RegisterAddress value found, or -1 when the
            // category is missing.
            Category softElementAddressCategory = (this.DeviceAddressAlgorithmTabItems.TabsA?[0] as Tab).CategorysA?.FirstOrDefault(x => (x as Category).NameA == "Tab_Com Param" || (x as Category).NameA == "通信参数") as Category;

            if (softElementAddressCategory == null)
            {
                return -1;
            }

            foreach (var item in softElementAddressCategory.ItemsA)
            {
                NameValueItem param = item as NameValueItem;
                if (param != null)
                {
                    if (param.Name == "SoftElementAddress")
                    {
                        return (param as Integer).CurValueA;
                    }
                    else if(param.Name == "RegisterAddress")
                    {
                        return (param as Integer).CurValueA;
                    }
                }
            }

            (CommunicationDeviceMgr.Instance.CurCommDeviceA as CommunicationDevice).style = CommunicationDevice.AddressStyle.LIST_STYLE;
            return -1;
        }

        /// <summary>
        /// 从模板中获取软元件长度
        /// </summary>
        /// <returns></returns>
        public int GetSoftElementNum()
        {
            // Reads the first item named SoftElementNum, RegisterNum or DataLen; -1 if the
            // category is missing.
            Category softElementNumCategory = (this.DeviceAddressAlgorithmTabItems.TabsA?[0] as Tab).CategorysA?.FirstOrDefault(x => (x as Category).NameA == "Tab_Com Param" || (x as Category).NameA == "通信参数") as Category;

            if (softElementNumCategory == null)
            {
                return -1;
            }

            foreach (var item in softElementNumCategory.ItemsA)
            {
                NameValueItem param = item as NameValueItem;
                if (param != null)
                {
                    if (param.Name == "SoftElementNum")
                    {
                        return (param as Integer).CurValueA;
                    }
                    else if(param.Name == "RegisterNum")
                    {
                        return (param as Integer).CurValueA;
                    }
                    else if(param.Name == "DataLen")
                    {
                        return (param as Integer).CurValueA;
                    }
                }
            }
            (CommunicationDeviceMgr.Instance.CurCommDeviceA as CommunicationDevice).style = CommunicationDevice.AddressStyle.LIST_STYLE;
            return 5;
        }

        /// <summary>
        /// 设置软元件长度
        /// </summary>
        /// <returns></returns>
        public int SetSoftElementNum(int value)
        {
            // Writes to SoftElementNum or RegisterNum only; a value of 0 or less returns -1 with
            // nothing written. A template holding only DataLen returns 0 with nothing changed.
            Category softElementNumCategory = (this.DeviceAddressAlgorithmTabItems.TabsA?[0] as Tab).CategorysA?.FirstOrDefault(x => (x as Category).NameA == "Tab_Com Param" || (x as Category).NameA == "通信参数") as Category;

            if (softElementNumCategory == null)
            {
                return -1;
            }

            foreach (var item in softElementNumCategory.ItemsA)
            {
                NameValueItem param = item as NameValueItem;
                if (param != null)
                {
                    if (param.Name == "SoftElementNum")
                    {
                        if (value <= 0)
                        {
                            return -1;
                        }

                        (param as Integer).CurValueA = value;
                        return 0;
                    }
                    else if(param.Name == "RegisterNum")
                    {
                        if (value <= 0)
                        {
                            return -1;
                        }

                        (param as Integer).CurValueA = value;
                        return 0;
                    }
                }

            }
            return 0;
        }

        public void GetValue(int moduleId, int addrssId)
        {
            // Refreshes every NameValueItem in the category from the gateway, looking each one up
            // by its own parameter name for the given module and address.
            Category softElementNumCategory = (this.DeviceAddressAlgorithmTabItems.TabsA?[0] as Tab).CategorysA?.FirstOrDefault(x => (x as Category).NameA == "Tab_Com Param" || (x as Category).NameA == "通信参数") as Category;

            if (softElementNumCategory == null)
            {
                return;
            }

            foreach (var item in softElementNumCategory.ItemsA)
            {
                NameValueItem param = item as NameValueItem;
                if (param != null)
                {
                    string value = "";
                    // The value always starts empty, and param.Value takes whatever string the
                    // call leaves in it, whatever res is.
                    int res = GatewaySdkManager.Instance.GW_GetModuleParam(moduleId, param.Name, ref value, addrssId);
                    param.Value = value;
                }
            }
        }

        public ICommand AddCommand
        {
            get
            {
                // Created on first access and reused on every later access.
                if (_AddCommand == null)
                    _AddCommand = new DelegateCommand<Object>(AddCmdExecute);
                return _AddCommand;
            }
        }

        private DelegateCommand<Object> _AddCommand;
        private void AddCmdExecute(object obj)
        {
            // An empty name, or one of 128 UTF-8 bytes or more, is refused; for example 43 Chinese
            // characters at 3 bytes each make 129 bytes and are refused despite being only 43
            // characters.
            if (string.IsNullOrEmpty(AddressName))
            {
                DorderixMessageBox.Show("In_NonameEmpty", MessageButtons.Normal, MessageIcons.Error);
                return;
            }
             
            if (Encoding.UTF8.GetByteCount(AddressName) >= 128)
            {
                DorderixMessageBox.Show("Lang_NameLong", MessageButtons.Normal, MessageIcons.Error);
                return;
            }

            // The command parameter is expected to be the dialog Window; any other value makes the
            // command do nothing.
            if (obj != null)
            {
                Window window = obj as Window;
                if (window != null)
                {
                    if (CommunicationDeviceMgr.Instance.CurCommDeviceA!=null)
                    {
                        AddressInfo addressInfo = new AddressInfo()
                        {
                            AddressNum = this.GetSoftElementNum(),
                            AddressName = this.AddressName
                        };
                        // CheckGridVisible tests the new length and start address against the
                        // device's address grid; 0 means they fit. Conflict and overflow each show
                        // a message, and any other code is silent.
                        int res = (CommunicationDeviceMgr.Instance.CurCommDeviceA as CommunicationDevice).CheckGridVisible(addressInfo, this.GetSoftElementNum(), this.GetSoftElementAddress());
                        if (res == 0)
                        {
                            // The new address holds a reference to this dialog's template object
                            // itself.
                            CommunicationAddress commAddress = new CommunicationAddress()
                            {
                                Name = AddressName,
                                AlgorithmItems = DeviceAddressAlgorithmTabItems,
                                IsAddAddress = false,
                                SoftElementNum = GetSoftElementNum(),// 可以小于1
                            };

                            // The dialog stays open unless AddAddress returns 0.
                            int defDeviceRes = (CommunicationDeviceMgr.Instance.CurCommDeviceA as CommunicationDevice).AddAddress(commAddress, GetSoftElementNum(), GetSoftElementAddress());
                            if (defDeviceRes == 0)
                            {
                                window.Close();
                            }
                        }
                        else
                        {
                            if (res == (int)CommunicationDevice.GridErrorType.GridConflict)
                            {
                                DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_AddressConflict"), MessageButtons.Normal, MessageIcons.Error);
                            }
                            if (res == (int)CommunicationDevice.GridErrorType.GridOverFlow)
                            {
                                DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_AddressError"), MessageButtons.Normal, MessageIcons.Error);
                            }
                        }
                    }

                }
            }
        }

        public ICommand ModifyCommand
        {
            get
            {
                if (_ModifyCommand == null)
                    _ModifyCommand = new DelegateCommand<Object>(ModifyCmdExecute);
                return _ModifyCommand;
            }
        }

        private DelegateCommand<Object> _ModifyCommand;
        /// <summary>
        /// When true, Close applies the edit through ModifyCmdExecute.
        /// </summary>
        public bool IsModify { get; set; } = false;

        private void ModifyCmdExecute(object obj)
        {
            if (obj != null)
            {
                Window window = obj as Window;
                if (window != null)
                {
                    if (CommunicationDeviceMgr.Instance.CurCommDeviceA != null)
                    {
                        if (AddressID != -1)
                        {
                            // ModifyAddressInfo gets the new length and position together with the
                            // old ones; on success the window closes only when the call did not
                            // come from Close.
                            int addressPos = this.GetSoftElementAddress();
                            if ((CommunicationDeviceMgr.Instance.CurCommDeviceA as CommunicationDevice).ModifyAddressInfo(AddressID, this.GetSoftElementNum(), addressPos, this.oldAddressNum, this.oldAddressP, true))
                            {
                                if (isClose)
                                {
                                    IsModify = false;
                                    window.Close();
                                }
                            }
                            else
                            {
                                // 修改失败,取消修改

                                this.SetSoftElementNum(this.oldAddressNum);
                                // The property must be set before SetSoftElementAddress runs,
                                // because that method writes whatever SoftElementAddress holds at
                                // that moment.
                                SoftElementAddress = this.oldAddressP;
                                SetSoftElementAddress();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handlers are detached first, then, in modify mode, isClose is cleared and the
        /// modification runs with the window left to the caller's closing.
        /// </summary>
        public void Close(object obj)
        {
            UnSubcribeAssociationAdr();

            if (IsModify)
            {
                isClose = false;
                ModifyCmdExecute(obj);
            }
        }

        /// <summary>
        /// 当控件被关闭的时候,解绑关联地址的事件.解绑轮询地址的事件
        /// </summary>
        public void UnSubcribeAssociationAdr()
        {
            // Does nothing without a template or without the communication parameter category.
            if (this.DeviceAddressAlgorithmTabItems != null)
            {
                Category itemCategory = (this.DeviceAddressAlgorithmTabItems.TabsA?[0] as Tab).CategorysA?.FirstOrDefault(x => (x as Category).NameA == "Tab_Com Param" || (x as Category).NameA == "通信参数") as Category;

                if (itemCategory == null)
                {
                    return;
                }

                // Items are found by name and then type-checked, so an item with the right name
                // but another type is left alone.
                object item = itemCategory.ItemsA.FirstOrDefault(p => p is NameValueItem && (p as NameValueItem).Name=="AssociatedAddress");
                if (item != null)
                {
                    EnumEntryAdr associatedEnum = item as EnumEntryAdr;
                    if (associatedEnum != null)
                    {
                        // Removing a handler that is not attached has no effect, so calling this
                        // twice is harmless.
                        associatedEnum.OnValueChanged -= CommunicationDeviceMgr.Instance.AssociatedList_OnValueChanged;
                    }
                }

                object item2 = itemCategory.ItemsA.FirstOrDefault(p => p is NameValueItem && (p as NameValueItem).Name == "PollEnable");
                if (item2 != null)
                {
                    GateWay.XmlParser.ParamTab.Boolean bol = item2 as GateWay.XmlParser.ParamTab.Boolean;
                    if (bol != null)
                    {
                        bol.OnValueChanged -= CommunicationDeviceMgr.Instance.PollStatus_OnValueChanged;
                    }
                }
            }
        }
    }
}
