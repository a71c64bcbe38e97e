/*
 * Three list-selection parameter items for a parameter tab. EnumerationG keeps a string selection
 * over a list supplied from outside and never exchanges it with the module. EnumerationLight
 * rebuilds its list of light or IO devices from the platform SDK on every read. It keeps the
 * selected list position in the module's user data and sends the chosen device's composite key
 * through SetParamUnit. GetParamUnit maps the module's stored key back to a list position.
 * EnumerationSendEvent selects a send event by integer id, re-reads events and their parameters
 * from the communication helper on each access, and raises OnSelectedChanged after a changed
 * selection.
 */
using Mvvm.Commands;
using VM.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Input;
using Apps.Data;
using VM.PlatformSDKCS;
using System.Linq;
using VMControls.Interface;
using GateWayServer;
using System.ComponentModel;
using VM.Controls;
using Apps.Localization;
using static VM.PlatformSDKCS.QualavexSdkDefine;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// Selection item whose value and list are held only in memory; GetParamUnit and SetParamUnit
    /// return 0 without reading or writing anything.
    /// </summary>
    public class EnumerationG : NameValueItem
    {
        private string CurValue;
        public string CurValueA
        {
            get
            {
                return CurValue;
            }
            set
            {
                //20180624如果存储的current值括号中带有[hex]，则去掉
                if (value != null)
                {
                    // Everything from the first '[' on is cut, but only when the '[' is not the
                    // first character: "Auto[1]" becomes "Auto", while "[1]" and "Auto" stay as
                    // they are.
                    int curvalue_pos = value.IndexOf('[', 0);
                    if (curvalue_pos > 0)
                    {
                        value = value.Remove(curvalue_pos);
                    }
                }                
                if (CurValue != value)
                {
                    CurValue = value;
                    OnPropertyChanged("CurValueA");
                }
            }
        }
        /// <summary>
        /// 枚举列表，键值对或者枚举结构都可以
        /// </summary>
        private IList EnumEntrys;
        public IList EnumEntrysA
        {
            get
            {
                return EnumEntrys;
            }
            set
            {
                if (EnumEntrys != value)
                {
                    // A different list drops the old selection by clearing the field directly, so
                    // no CurValueA notification is raised for it; the list notification below is
                    // raised even when the same list is assigned again.
                    CurValue = null;
                    EnumEntrys = value;
                }
                OnPropertyChanged("EnumEntrysA");
            }
        }

        /// <summary>
        /// 回避的不是必须的
        /// </summary>
        public override bool NeedInit
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 重载
        /// </summary>
        /// <returns></returns>
        public override int GetParamUnit()
        {
            //由于算子节点没有，所以读取算子默认值
            return 0;
        }

        /// <summary>
        /// 重载
        /// </summary>
        /// <returns></returns>
        public override int SetParamUnit()
        {
            return 0;
        }

    }

    /// <summary>
    /// Drop-down of connected light source or IO devices. The selected list position is kept per
    /// item in the module's user data under NameA + "CurVal", and the value sent to the module is
    /// the chosen entry's ReservedProperty key.
    /// </summary>
    public class EnumerationLight : NameValueItem
    {
        // 光源设备类型
        private IList Lights = new int[] { 4100, 4456705, 4456706, 516, 8913412, 8917764, 25690628, 4102, 16712196, 21238532, 47120904 };

        //IO设备类型
        private IList IOs = new int[] { 4456705, 4456706, 8912896, 8913412, 3670016, 8917764, 25690628, 16712196, 47120904 };

        public int DefaultValue;
        public int CurValue;

        /// <summary>
        /// Filters the device list: "Light" keeps only types found in Lights, "IO" only types found
        /// in IOs, and any other value keeps every device.
        /// </summary>
        public string DeviceType; //光源类型枚举（区分光源和IO）

        /// <summary>
        /// Binds the named callbacks "GetLight" and "DeleteLight" to this instance, removing any
        /// earlier registration under each name before adding the new one.
        /// </summary>
        public override void OnInniterBusinessFinish()
        {
            FunctionCameraManager.UnRegister("GetLight");
            FunctionCameraManager.Register("GetLight", this.GetLight);

            FunctionCameraManager.UnRegister("DeleteLight");
            FunctionCameraManager.Register("DeleteLight", this.DeleteLight);
        }

        public override string DisplayType
        {
            get { return "EnumerationLight"; }
            set { }
        }

        /// <summary>
        /// Raising both notifications makes bound views read EnumEntrysA again, which re-queries
        /// the devices, and CurValueA, which re-reads the stored position.
        /// </summary>
        public void GetLight()
        {
            OnPropertyChanged("EnumEntrysA");
            OnPropertyChanged("CurValueA");
        }

        /// <summary>
        /// Re-syncs the selection with the module's stored key; when that key differs from Value
        /// and matches no device, GetParamUnit falls back to position 0.
        /// </summary>
        public void DeleteLight()
        {
            GetParamUnit();
        }

        public int DefaultValueA
        {
            get
            {
                return DefaultValue;
            }
            set
            {
                DefaultValue = value;
            }
        }

        /// <summary>
        /// The getter prefers the position stored in the module's user data, parsed from UTF-8
        /// text, and keeps the cached field when the entry is missing or reading or parsing throws.
        /// </summary>
        public virtual int CurValueA
        {
            get
            {
                try
                {
                    Byte[] data = GetVmModule().UserData[NameA + "CurVal"];
                    if (data != null)
                    {
                        CurValue = Convert.ToInt32(Dorderix.Util.StringUtil.UTF8GetString(data));
                    }
                }
                catch (Exception)
                {

                }
                return CurValue;
            }
            set
            {
                if (CurValue != value)
                {
                    CurValue = value;
                    // Persists the new position in the owner module of the top AlgorithmTabRoot;
                    // when that node or its owner module is missing, persisting is skipped, but
                    // the field and the notification still change.
                    try
                    {
                        var parentBaseNode = GetTopBaseNode() as AlgorithmTabRoot;
                        var module = parentBaseNode.Owner as VmModule;

                        if (module != null)
                        {
                            module.UserData[NameA + "CurVal"] = Dorderix.Util.StringUtil.UTF8GetBytesPadZero(CurValue.ToString());
                        }
                    }
                    catch (Exception)
                    {

                    }
                    OnPropertyChanged("CurValueA");
                }
            }
        }
        /// <summary>
        /// 枚举列表，键值对或者枚举结构都可以
        /// </summary>
        private IList EnumEntrys;
        public IList EnumEntrysA
        {
            get
            {
                // Every read rebuilds the list from the SDK, so Value, GetParamUnit and each
                // binding read trigger a fresh device query; the result is null when the module
                // list cannot be read.
                EnumEntrys = this.GetAllConnectedLightSourceDevices();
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

        /// <summary>
        /// 值接口
        /// </summary>
        public override string Value
        {
            get
            {
                // CurValue is used as a list index, which lines up with the entries' ValueA
                // because the placeholder sits at index 0 and kept devices at 1..n in order. With
                // two kept devices the list is [placeholder, A, B], and CurValue 2 gives B's key.
                // A null list or a position at or past Count gives null.
                if (EnumEntrysA != null && CurValueA < EnumEntrysA.Count)
                {
                    return (EnumEntrysA[CurValue] as EnumEntry).ReservedProperty.ToString();
                }
                else
                    return null;
            }
        }
        private DelegateCommand _SelectedChangedCommand = null;
        public ICommand SelectedChangedCommand
        {
            get
            {
                if (_SelectedChangedCommand == null)
                    _SelectedChangedCommand = new DelegateCommand(SelectedChangedCmdExecute);
                return _SelectedChangedCommand;
            }
        }

        private DelegateCommand _ClickCommand = null;
        public ICommand ClickCommand
        {
            get
            {
                if (_ClickCommand == null)
                    _ClickCommand = new DelegateCommand(ClickCmdExecute);
                return _ClickCommand;
            }
        }
        /// <summary>
        /// Builds device entries from the first module returned for type code 7; only that module's
        /// "LightDeviceList" binary data is read. Returns null after a message box if the module
        /// list cannot be read. Returns an empty list when there is no module, no data, or an
        /// exception while reading.
        /// </summary>
        private IList GetAllConnectedLightSourceDevices()
        {
            QualavexSdkDefine.QUALAVEX_MODULE_BASIC_INFO_LIST moduleList = new QualavexSdkDefine.QUALAVEX_MODULE_BASIC_INFO_LIST();
            try
            {
                moduleList = VM.PlatformSDKCS.ServerSDKManager.serverSDKManager.mGlobalModuleManager.GetModuleListByType(7).Value;
            }
            catch (VmException)
            {
                DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_GetGlobalLightListERR"), MessageIcons.ERROR);
                return null;
            }

            IList lst = new List<object>();
            if (moduleList.nNum != 0)
            {
                uint triggerModuleID = moduleList.astModuleInfo[0].nModuleID;

                IntPtr PtrLightDeviceList = IntPtr.Zero;
                try
                {
                    //获取设备列表
                    int ret = VM.PlatformSDKCS.ServerSDKManager.serverSDKManager.mModuleManager.GetBinaryData(triggerModuleID, "LightDeviceList", out PtrLightDeviceList, 3000);
                    // Only a positive result is read as a device list structure.
                    if (ret > 0)
                    {
                        QUALAVEX_LIGHT_DEVICE_LIST sLightDevice = (QUALAVEX_LIGHT_DEVICE_LIST)Marshal.PtrToStructure(PtrLightDeviceList, typeof(QUALAVEX_LIGHT_DEVICE_LIST));
                        int curNum = 0;
                        for (int i = 0; i < sLightDevice.nCount; i++)
                        {
                            int deviceType = sLightDevice.stLightDevice[i].nDeviceType;


                            //判断当前设备类型
                            if (DeviceType == "Light" && !Lights.Contains(deviceType)
                                || (DeviceType == "IO" && !IOs.Contains(deviceType)))
                                continue;

                            // Each kept device becomes an entry whose ReservedProperty is the key
                            // sent to the module: device index, module ID, device type and GUID
                            // joined with '#'.
                            EnumEntry enumEntry = new EnumEntry();
                            enumEntry.DisplayNameA = Dorderix.Util.StringUtil.UTF8GetString(sLightDevice.stLightDevice[i].chszDeviceName);//枚举显示
                            // Numbering counts kept devices only, so filtered-out devices leave no
                            // gaps: raw devices 0 and 3, if both kept, become 1 and 2.
                            enumEntry.ValueA = curNum + 1;//枚举值
                            //从1开始

                            enumEntry.ReservedProperty = sLightDevice.stLightDevice[i].nIndex.ToString() + "#" + triggerModuleID.ToString() + "#" + deviceType.ToString() + "#" + sLightDevice.stLightDevice[i].chszDeviceGuid;

                            lst.Add(enumEntry);

                            curNum += 1;
                        }

                        // The placeholder with value 0 is added first only when at least one
                        // device was kept, so an empty result stays empty.
                        if (lst.Count > 0)
                        {
                            EnumEntry enumEntry = new EnumEntry();
                            String str = AppLocalizationService.GetLang("Lang_PlzChoose");
                            enumEntry.DisplayNameA = str;
                            enumEntry.DescriptionA = str;
                            enumEntry.ValueA = 0;
                            // Key -1 matches the "-1" that SetParamUnit sends for no selection, so
                            // GetParamUnit maps that stored value back to this placeholder.
                            enumEntry.ReservedProperty = -1;

                            lst.Insert(0, enumEntry);
                        }
                    }

                }
                catch (Exception)
                {
                }
                finally
                {
                    // The unmanaged buffer is released whether reading it succeeded or threw.
                    if (PtrLightDeviceList != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(PtrLightDeviceList);
                        PtrLightDeviceList = IntPtr.Zero;
                    }
                }


            }

            return lst;
        }

        public override int SetParamUnit()
        {
            String strVshow = Value;
            //20181121 如果未选择任何一个光源（EnumerationLight的值为空），设置为-1
            if (string.IsNullOrEmpty(strVshow))
            {
                strVshow = "-1";
            }
            return SetParamUnitByZmq(strVshow);
        }

        /// <summary>
        /// Reads the module's stored key for Name. When it differs from Value, selects the entry
        /// with that key, or position 0 if none matches; setting CurValueA also writes the position
        /// to user data. Failures in that mapping are shown and logged but still return 0. A
        /// failure reading the parameter marks the item as in error and returns -1.
        /// </summary>
        public override int GetParamUnit()
        {

            MyItemState = ItemState.Normal;
            string result = string.Empty;
            VmModule module = GetVmModule();
            try
            {
                if (module != null)
                    result = module.Params[Name];

                string getValue = result;
                string curValue = Value;
                // OldValue records the module's value so a later selection change is compared
                // against what the module holds.
                OldValue = getValue;
                try
                {
                    if (curValue != getValue)
                    {

                        bool flag = false;
                        foreach (var item in EnumEntrysA)
                        {
                            var entry = item as EnumEntry;
                            if (entry != null)
                            {
                                if (entry.ReservedProperty.ToString() == getValue)
                                {
                                    CurValueA = entry.ValueA;
                                    flag = true;
                                    break;
                                }
                            }

                        }
                        if (!flag)
                        {
                            CurValueA = 0;
                        }

                    }
                }
                catch (Exception ex)
                {
                    String str = AppLocalizationService.GetLang("Lang_ParamGet");
                    DorderixMessageBox.Show(str + ex.Message, MessageIcons.ERROR);
                    Log.LogHelper.Error("获取失败！！！！！名称：" + Name + " des:" + Description + "  获取值:" + result);
                }
                return 0;
            }
            catch (Exception)
            {
                MyItemState = ItemState.Error;
                return -1;
            }

        }

        public void SelectedChangedCmdExecute()
        {
            if (IsUnConnect())
            {
                return;
            }
            string value = Value;

            // Only a value differing from the last one known on the module is sent; OldValue and
            // the follow-up refresh and PreExecuteRun happen only when SetParamUnit returns 0.
            if (OldValue != value)
            {
                int ret = SetParamUnit();
                if (ret == 0)
                {
                    OldValue = value;
                    //20181116 解决下拉列表光源ID修改，点击图片时候修改光源ID，需要GetParamUnit刷新一次
                    if (DeviceType == "Light" && GetTopBaseNode() as AlgorithmTabRoot != null &&
                        ((GetTopBaseNode() as AlgorithmTabRoot).Owner as VmModule).StrModuleName != "ImageAcquisitionModule")
                    {
                        (GetTopBaseNode() as AlgorithmTabRoot).GetItemsValueUnit();
                    }
                    PreExecuteRun();
                }}

        }
        public void ClickCmdExecute()
        {
            OpenGlobalLight();
        }
        /// <summary>
        /// Opens the global light settings through the named function "GlobalLightSet"; a thrown
        /// exception is logged and turns into false.
        /// </summary>
        public virtual bool OpenGlobalLight()
        {
            try
            {
                FunctionManager.Execute("GlobalLightSet");
                return true;
            }
            catch (Exception ex)
            {
                Log.LogHelper.Error("function GlobalCameraSet execute error:" + ex.ToString());
                return false;
            }
        }
    }

    /// <summary>
    /// Send-event selection holding an integer event id; its event list and event parameter list
    /// come from the communication helper and are re-queried on every read.
    /// </summary>
    public class EnumerationSendEvent : NameValueItem
    {
        public int CurValue;
        public int CurValueA
        {
            get
            {
                return CurValue;
            }
            set
            {
                if (CurValue != value)
                {
                    CurValue = value;
                    OnPropertyChanged("CurValueA");
                }
            }
        }

        /// <summary>
        /// 重载，用于数值显示
        /// </summary>
        public override string DisplayType
        {
            get
            {
                return "EnumerationSendEvent";
            }
        }

        /// <summary>
        /// 重载
        /// </summary>
        public override string Value
        {
            get
            {
                return CurValue + "";
            }
            set
            {
                // Int32.Parse throws for null or non-integer text, leaving the selection
                // unchanged.
                CurValueA = Int32.Parse(value);
            }
        }

        /// <summary>
        /// 枚举列表，键值对或者枚举结构都可以
        /// </summary>
        private IList EnumEntrys;
        public IList EnumEntrysA
        {
            get
            {
                EnumEntrys = CommunicationMgrHelper.GetAllSendEvents();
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

        private const int ModuleId = 0;
        private IList eventParamsList;
        /// <summary>
        /// 通讯事件参数枚举列表
        /// </summary>
        public IList EventParamsList
        {
            get
            {
                // Parameters follow the currently selected event id, so a view reading this after
                // a selection change gets that event's parameters.
                eventParamsList = CommunicationMgrHelper.GetAllSendEventParams(this.CurValueA);
                return eventParamsList;
            }
        }

        public event SelectedChangedHandler OnSelectedChanged;

        public delegate void SelectedChangedHandler(object sender, EventArgs e);

        private DelegateCommand _SelectedChangedCommand = null;
        public ICommand SelectedChangedCommand
        {
            get
            {
                if (_SelectedChangedCommand == null)
                    _SelectedChangedCommand = new DelegateCommand(SelectedChangedCmdExecute);
                return _SelectedChangedCommand;
            }
        }

        public void SelectedChangedCmdExecute()
        {
            if (IsUnConnect())
            {
                return;
            }
            //获取文本值
            string value = Value;

            // OnSelectedChanged is raised after any changed value, even when SetParamUnit does not
            // return 0, while OldValue and PreExecuteRun depend on that success.
            if (OldValue != value)
            {
                int ret = SetParamUnit();
                if (ret == 0)
                {
                    OldValue = value;
                    PreExecuteRun();
                }
                if (OnSelectedChanged != null)
                {
                    EventArgs args = new EventArgs();
                    OnSelectedChanged(this, args);
                }

            }

            if (CurValueA > 0)
            {
                VmModule module = GetVmModule();

                if (module == null)
                {
                    return;
                }

            }
        }


        public override int SetParamUnit()
        {
            return base.SetParamUnit();
        }

        /// <summary>
        /// 重载，向SDK获取
        /// </summary>
        public override int GetParamUnit()
        {
            return base.GetParamUnit();
        }
    }
}
