/*
 * Keeps the shared list of heartbeat entries shown in the UI, each holding a heartbeat ID and
 * optionally bound to a communication device or device address by display name. AddCommand asks
 * the native layer for a new heartbeat ID and appends a default entry. AddHeartItem rebuilds
 * entries from string settings keyed by heartbeat ID. ChangeBindDevice and ChangeBindAddress
 * update entry names when a bound device or address is renamed or removed, matching against
 * BindDeviceItems. LangChanged relabels each entry's type after a language switch and keeps its
 * entered values.
 */
using Apps.Localization;
using VeldeDor.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Collections.ObjectModel;
using GateWay.XmlParser;
using GateWay.XmlParser.ParamTab;
using GateWay.Xml;
using System.IO;
using Mvvm;
using Mvvm.Commands;
using GateWayCommonLib;
using Apps.ErrorCode;
using GateWayServer;

namespace GateWayFramework
{
    public class HeartBeatMgr : GwModule
    {
        /// <summary>
        /// Bindable names checked by the rename and delete methods below; address bindings take the
        /// form device name, dash, address name, which the substring logic in ChangeBindDevice
        /// depends on.
        /// </summary>
        public static ObservableCollection<string> BindDeviceItems = new ObservableCollection<string>();//能绑定的设备名称
        /// <summary>
        /// Created eagerly. The constructor is public, but AddHeartItem always adds to this
        /// instance's list.
        /// </summary>
        private static readonly HeartBeatMgr instance = new HeartBeatMgr(); //create class instance

        private DelegateCommand _AddCommand;
        /// <summary>
        /// Public field behind ItemsA; replacing it directly raises no property change, while the
        /// ItemsA setter does.
        /// </summary>
        public ObservableCollection<HeartParams> Items = new ObservableCollection<HeartParams>();
        public HeartBeatMgr()
        {

        }

        public static HeartBeatMgr Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// 设备项信息集合
        /// </summary>
        public ObservableCollection<HeartParams> ItemsA
        {
            get { return Items; }
            set
            {
                Items = value;
                OnPropertyChanged("ItemsA");
            }
        }

        public ICommand AddCommand
        {
            get
            {
                // Built once on first access and reused afterwards.
                if (_AddCommand == null)
                {
                    _AddCommand = new DelegateCommand(AddCmdExecute);
                }

                return _AddCommand;
            }
        }


        /// <summary>
        /// 添加
        /// </summary>
        private void AddCmdExecute()
        {
            // The cap is the device manager's maximum device count. For example, with a maximum of
            // 8 and 8 entries, an error is shown and no native call is made.
            if (Items.Count >= CommunicationDeviceMgr.Instance.MaxDevCount)//添加时判断是否超过最大数量
            {
                DorderixMessageBox.Show(AppLocalizationService.GetLang("最多添加") + " :" + CommunicationDeviceMgr.Instance.MaxDevCount.ToString(), MessageButtons.Normal, MessageIcons.Error);
                return;
            }
            try
            {
                int ID = -1;
                // The native call writes the new ID through the ref argument; 0 means success, and
                // any other value is an error code shown through ErrorCodeInfo.
                int nRet = NativeMethods.GW_PF_AddHeart(ref ID);
                if (nRet == 0)
                {
                    HeartParams paramsA = new HeartParams()
                    {
                        HeartID = ID,
                        IndexA = ItemsA.Count + 1,
                        HeartTypeA = AppLocalizationService.GetLang("SingleData"),
                        IsSingleData = true,
                        IsDoubleData = false,
                        IsEnable = false
                    };
                    paramsA.DeviceSelectorA.CurValueA = "";
                    ItemsA.Add(paramsA);
                    // Called only after the entry is in the list, with the defaults set above.
                    paramsA.SetHeartInfo();
                }
                else
                {
                    DorderixMessageBox.Show("添加心跳失败,ErrorCode:" + ErrorCodeInfo.GetErrorInfo(nRet), MessageButtons.Normal, MessageIcons.Warning);
                }

            }
            catch (Exception e)
            {
                // Exceptions are only logged; the user sees no message in that case.
                Apps.Log.LogHelper.objLog.Error("添加心跳失败,异常信息:" + e.ToString());
            }
        }

        public void ChangeBindDevice(string deviceName, bool isDelete, string changeName = null, bool hasAddress = false)
        {
            // A direct device binding is handled first. The address path runs only when the name
            // itself is not bound and hasAddress is set.
            if (BindDeviceItems.Contains(deviceName))
            {
                // Only the first entry with this name is changed.
                HeartParams paramsA = ItemsA?.FirstOrDefault(p => p.DeviceSelectorA.CurValueA == deviceName);
                if (paramsA != null)
                {
                    paramsA.DeleteRelation(deviceName);
                    if (isDelete)
                    {
                        // Deleting clears both IDs and the name and disables the entry; renaming
                        // keeps the IDs.
                        paramsA.CurDeviceID = -1;
                        paramsA.CurAddressId = -1;
                        paramsA.DeviceSelectorA.CurValueA = "";
                        paramsA.IsEnable = false;
                    }
                    else
                    {
                       paramsA.DeviceSelectorA.CurValueA = changeName;
                    }
                }
            }
            else if (hasAddress)
            {
                List<string> tempList = new List<string>();
                foreach (string item in BindDeviceItems)
                {
                    // Only bound names that start with deviceName followed by a dash are collected.
                    if (item.StartsWith(deviceName + "-"))
                    {
                        tempList.Add(item);
                    }
                }
                // The matches are copied to a list first, so the bindable names are not enumerated
                // while entries are changed.
                for (int i = 0; i < tempList.Count; i++)
                {
                    HeartParams paramsA = ItemsA?.FirstOrDefault(p => p.DeviceSelectorA.CurValueA == tempList[i]);
                    if (paramsA != null)
                    {
                        paramsA.DeleteRelation(tempList[i]);
                        if (isDelete)
                        {
                            paramsA.CurDeviceID = -1;
                            paramsA.CurAddressId = -1;
                            paramsA.DeviceSelectorA.CurValueA = "";
                            paramsA.IsEnable = false;
                        }
                        else
                        {
                            int iLength = deviceName.Length;
                            // Keeps the address part after the old device name and dash. For
                            // example, with device "PLC1" and value "PLC1-A2", iLength is 4 and
                            // Substring(5, 2) gives "A2". Renaming to "PLC2" then gives "PLC2-A2".
                            string strAddress = paramsA.DeviceSelectorA.CurValueA.Substring(iLength + 1, paramsA.DeviceSelectorA.CurValueA.Length - iLength - 1);
                            paramsA.DeviceSelectorA.CurValueA = changeName + "-" + strAddress;
                        }
                    }
                }
            }
        }
        public void ChangeBindAddress(string deviceName, string addressName, bool isDelete, string changeName = null)
        {
            string DisplayNameA = deviceName + "-" + addressName;
            // Skips a rename to the same address name, so an unchanged name leaves the entry
            // alone.
            if (BindDeviceItems.Contains(DisplayNameA) && DisplayNameA != deviceName + "-" + changeName)
            {
                HeartParams paramsA = ItemsA?.FirstOrDefault(p => p.DeviceSelectorA.CurValueA == DisplayNameA);
                if (paramsA != null)
                {
                    paramsA.DeleteRelation(DisplayNameA);
                    if (isDelete)
                    {
                        paramsA.CurAddressId = -1;
                        paramsA.CurDeviceID = -1;
                        paramsA.DeviceSelectorA.CurValueA = "";
                        paramsA.IsEnable = false;
                    }
                    else
                    {
                        paramsA.DeviceSelectorA.CurValueA = deviceName + "-" + changeName;
                    }
                }
            }
        }
        /// <summary>
        /// Appends entries without clearing existing ones. Each inner dictionary is read by key:
        /// SelectDeviceID, SelectAddressID, Int0 or String0, HeartType, Interval and Enable. Type
        /// "2" also reads Int1 or String1, and a missing key throws. Index numbers start at 1 in
        /// key enumeration order.
        /// </summary>
        public void AddHeartItem(Dictionary<int, Dictionary<string, string>> HeartInfoList)
        {
            if (HeartInfoList.Count <= 0)
            {
                return;
            }
            int i = 1;
            foreach (int item in HeartInfoList.Keys)
            {
                bool isInt = false;
                HeartParams heartObject = new HeartParams();
                heartObject.HeartID = item;
                heartObject.IndexA = i;
                i++;
                int tempId = -1;
                int.TryParse(HeartInfoList[item]["SelectDeviceID"], out tempId);
                object tempDev = CommunicationDeviceMgr.Instance.ItemsA.FirstOrDefault(p => (p as CommunicationDevice).nNodeID == tempId);
                // The device is bound only when the ID is positive and a device with that node ID
                // exists; otherwise the name stays empty.
                if (tempId > 0 && tempDev != null)
                {
                    heartObject.CurDeviceID = tempId;
                    int tempAddressId = -1;
                    // A positive address ID binds the address. If that address is not found on the
                    // device, the ID is kept but the name is empty.
                    if (int.TryParse(HeartInfoList[item]["SelectAddressID"], out tempAddressId) && tempAddressId > 0)
                    {
                        heartObject.CurAddressId = tempAddressId;
                        var tempAddress = (tempDev as CommunicationDevice).EnumEntrysA.FirstOrDefault(p => p.nNodeID == tempAddressId);
                        heartObject.DeviceSelectorA.CurValueA = tempAddress != null ? tempAddress.DisplayNameB : "";
                    }
                    else
                    {
                        heartObject.DeviceSelectorA.CurValueA = (tempDev as CommunicationDevice).DisplayNameA;
                    }
                    // Integer mode depends on the module having an address parameter file. It can
                    // only be set when a device was found.
                    if (OnlyInt((tempDev as CommunicationDevice).ModuleName))
                    {
                        isInt = true;
                    }
                }
                else
                {
                    heartObject.DeviceSelectorA.CurValueA = "";
                }
                if (isInt)
                {
                    // In integer mode the value is also stored as the old value; the string branch
                    // sets only the current value.
                    heartObject.HeartStrValue.CurValueA = HeartInfoList[item]["Int0"];
                    ((NameValueItem)heartObject.HeartStrValue).OldValue = HeartInfoList[item]["Int0"];

                    heartObject.HeartStrValueA.CurValueA = HeartInfoList[item]["Int0"];
                    ((NameValueItem)heartObject.HeartStrValueA).OldValue = HeartInfoList[item]["Int0"];

                }
                else
                {
                    heartObject.HeartStrValue.CurValueA = HeartInfoList[item]["String0"];
                    heartObject.HeartStrValueA.CurValueA = HeartInfoList[item]["String0"];

                }

                // "1" means single data and "2" means multi data. Any other value leaves the type
                // fields as the constructor set them.
                if (HeartInfoList[item]["HeartType"] == "1")
                {
                    heartObject.HeartTypeA = AppLocalizationService.GetLang("SingleData");
                    heartObject.IsSingleData = true;
                    heartObject.IsDoubleData = false;
                }
                else if (HeartInfoList[item]["HeartType"] == "2")
                {
                    heartObject.HeartTypeA = AppLocalizationService.GetLang("MultiData");
                    heartObject.IsDoubleData = true;
                    heartObject.IsSingleData = false;
                    if (isInt)
                    {
                        // A second value is loaded only for multi data.
                        heartObject.HeartStrValueB.CurValueA = HeartInfoList[item]["Int1"];
                        ((NameValueItem)heartObject.HeartStrValueB).OldValue = HeartInfoList[item]["Int1"];

                    }
                    else
                    {
                        heartObject.HeartStrValueB.CurValueA = HeartInfoList[item]["String1"];
                    }

                }
                int iInterval = -1;
                // A value that fails to parse or is negative leaves TimeInterval at its existing
                // value.
                if (int.TryParse(HeartInfoList[item]["Interval"], out iInterval) && iInterval >= 0)
                {
                    heartObject.TimeInterval.CurValueA = iInterval;
                }

                // Only "0" disables; any other text, including empty, enables.
                heartObject.IsEnable = HeartInfoList[item]["Enable"] == "0" ? false : true;
                // The add runs through the UI dispatcher and waits, so the bound collection
                // changes on that dispatcher's thread even when this method is called elsewhere.
                CurrentUIHelper.Instance.GetDispatcher.Invoke(() =>
                {
                    HeartBeatMgr.Instance.Items.Add(heartObject);
                });
            }
        }
        public void LangChanged(string langName)
        {
            foreach (var item in ItemsA)
            {
                // The type is read from the label text (its key's text, or either language) before the labels are
                // rebuilt, because the label is about to be replaced with the new language's text.
                bool isSingleData = item.HeartTypeA == AppLocalizationService.GetLang("SingleData") || item.HeartTypeA == "单数据" || item.HeartTypeA == "Single Data";
                // The values are copied before the type list and label are replaced and written
                // back afterwards, so each entry keeps its values across the relabel.
                string SingleValue = "";
                string DoubleValue1 = "";
                string DoubleValue2 = "";
                if (isSingleData)
                {
                    SingleValue = item.HeartStrValue.CurValueA;
                }
                else
                {
                    DoubleValue1 = item.HeartStrValueA.CurValueA;
                    DoubleValue2 = item.HeartStrValueB.CurValueA;
                }
                item.SelectHeartTypes = new List<string>() { AppLocalizationService.GetLang("SingleData"), AppLocalizationService.GetLang("MultiData") };
                // Entries with no bound device get an empty name.
                if (item.CurDeviceID < 0)
                {
                    item.DeviceSelectorA.CurValueA = "";

                }
                if (isSingleData)
                {
                    item.HeartTypeA = AppLocalizationService.GetLang("SingleData");
                    item.HeartStrValue.CurValueA = SingleValue;
                }
                else
                {
                    item.HeartTypeA = AppLocalizationService.GetLang("MultiData");
                    item.HeartStrValueA.CurValueA = DoubleValue1;
                    item.HeartStrValueB.CurValueA = DoubleValue2;
                }
            }
        }
        public bool OnlyInt(string moduleName)
        {
            bool IsOnlyInt = false;

            // For strDllName "X" and module "M", the two candidates are
            // X\Module\M\MAddressParam.xml and X\GateWay\Module\M\MAddressParam.xml.
            var OnlyIntPath1 = CommunicationDeviceMgr.Instance.strDllName + "\\Module\\" + moduleName + "\\" + moduleName + "AddressParam.xml";
            var OnlyIntPath2 = CommunicationDeviceMgr.Instance.strDllName + "\\GateWay\\Module\\" + moduleName + "\\" + moduleName + "AddressParam.xml";

            // The result depends only on whether a file exists; its contents are not read.
            IsOnlyInt = File.Exists(OnlyIntPath1) || File.Exists(OnlyIntPath2);

            return IsOnlyInt;
        }
    }
}
