/*
 * Selects a data center module and lists its data queues. Each read of EnumEntrysA rebuilds the
 * module list from the platform SDK and refills two ID-to-name dictionaries. QueueList and
 * CurValue2Value look IDs up in the module-name dictionary, so queues and the value text are found
 * only for modules present in the last fetched list. The selection is the module's node ID,
 * exchanged with the module as the text "ID+moduleName": SetParamUnit sends it and GetParamUnit
 * parses it back.
 */
using VM.PlatformSDKCS;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Windows.Input;
using Mvvm.Commands;
using VM.Core;
using Apps.Data;
using VM.Controls;
using System.Windows;
using VMControls.BaseInterface;
using VMControls.Interface;
using Dorderix.Xml;
using Apps.Log;
using Apps.Localization;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// 数据结构新增枚举结构
    /// </summary>
    public class EnumerationDataCenter : Enumeration
    {
        /// <summary>
        /// Replaced through the out parameters of GetAllDataCenterModules on each EnumEntrysA read
        /// and keyed by raw node ID.
        /// </summary>
        private Dictionary<int, string> dictNodeID4ModuleName = new Dictionary<int, string>();
        private Dictionary<int, string> dictNodeID4DisplayName = new Dictionary<int, string>();
        public const int ModuleNodeIDBase = 0;
        /// <summary>
        /// Node IDs at or above this value are displayed reduced by it, while ValueA keeps the raw
        /// ID.
        /// </summary>
        public const int ModuleNodeIDBaseBefore = 12000;

        /// <summary>
        /// 重载，用于数值显示
        /// </summary>
        public override string DisplayType
        {
            get
            {                   
                return "Enumeration";                                                     
            }
        }

        /// <summary>
        /// 重载
        /// </summary>
        public override int CurValueA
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
        /// 值接口
        /// </summary>
        public override string Value
        {
            get
            {
                return CurValue2Value();
            }
            set
            {
                CurValueA = Value2CurValue(value);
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
                // Each read replaces both dictionaries; if the module list cannot be read they are
                // left empty and the list is null.
                EnumEntrys = this.GetAllDataCenterModules(out dictNodeID4ModuleName, out dictNodeID4DisplayName);
                return EnumEntrys;
            }
            set
            {
                if (EnumEntrys != value)
                {
                    EnumEntrys = value;                    
                }
            }
        }

        public event SelectedChangedHandler OnSelectedChanged;

        public delegate void SelectedChangedHandler(object sender, EventArgs e);

        private IList queueList;

        /// <summary>
        /// 绑定数据队列下拉框列表
        /// </summary>
        public IList QueueList
        {
            get
            {
                // Queues are fetched for the currently selected module ID, using the dictionary
                // from the latest EnumEntrysA read.
                queueList = this.GetAllQueues(this.CurValueA);
                return queueList;
            }
        }

        private bool flagFirstQueue = true;  // 是否是第一次获取数据队列的comboBox

        /// <summary>
        /// 获得所有数据中心模块
        /// </summary>
        private IList GetAllDataCenterModules(out Dictionary<int, string> NodeID4ModuleName,
            out Dictionary<int, string> NodeID4DisplayName)
        {
            // Entries use the raw node ID as ValueA and "%ID name%" as display text. The
            // placeholder with ValueA -1 is put first only when at least one module exists. A
            // repeated node ID makes Dictionary.Add throw, and nothing here catches it.
            IList lst = new List<EnumEntry>();
            NodeID4ModuleName = new Dictionary<int, string>();
            NodeID4DisplayName = new Dictionary<int, string>();

            //获得所有连接的数据中心模块
            QualavexSdkDefine.QUALAVEX_MODULE_BASIC_INFO_LIST stModuleInfoList = new QualavexSdkDefine.QUALAVEX_MODULE_BASIC_INFO_LIST();
            try
            {
                // Type code 4 selects the modules listed here; a VmException shows a message and
                // yields null.
                stModuleInfoList = ServerSDKManager.serverSDKManager.mGlobalModuleManager.GetModuleListByType(4).Value;
            }
            catch (VmException)
            {
                DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_DataQueueGetModuleListERR"), MessageIcons.ERROR);
                return null;
            }
            if (stModuleInfoList.nNum != 0)
            {
                for (int i = 0; i < stModuleInfoList.nNum; i++)
                {
                    EnumEntry enumEntry = new EnumEntry();

                    // ID 12003 is shown as "%3 Name%", while ID 5 is shown as "%5 Name%".
                    uint moduID = stModuleInfoList.astModuleInfo[i].nModuleID >= ModuleNodeIDBaseBefore ? stModuleInfoList.astModuleInfo[i].nModuleID - ModuleNodeIDBaseBefore : stModuleInfoList.astModuleInfo[i].nModuleID;
                    
                    enumEntry.DisplayNameA = "%" + moduID + " " + Dorderix.Util.StringUtil.UTF8GetString(stModuleInfoList.astModuleInfo[i].strDisplayName) + "%";
                    enumEntry.DescriptionA = "%" + moduID + " " + Dorderix.Util.StringUtil.UTF8GetString(stModuleInfoList.astModuleInfo[i].strDisplayName) + "%";
                    enumEntry.ValueA = (int)stModuleInfoList.astModuleInfo[i].nModuleID;

                    lst.Add(enumEntry);
                    NodeID4DisplayName.Add((int)stModuleInfoList.astModuleInfo[i].nModuleID, Dorderix.Util.StringUtil.UTF8GetString(stModuleInfoList.astModuleInfo[i].strDisplayName));
                    NodeID4ModuleName.Add((int)stModuleInfoList.astModuleInfo[i].nModuleID, Dorderix.Util.StringUtil.UTF8GetString(stModuleInfoList.astModuleInfo[i].strModuleName));
                }
            }

            if (lst.Count > 0)
            {
                EnumEntry enumEntry = new EnumEntry();
                enumEntry.DisplayNameA = strChoice;
                enumEntry.DescriptionA = strChoice;
                enumEntry.ValueA = -1;

                lst.Insert(0, enumEntry);
            }
            return lst;
        }

        /// <summary>
        /// 获得所有数据队列
        /// </summary>
        private IList GetAllQueues(int moduNodeID)
        {
            //所有队列
            IList lst = new ObservableCollection<object>();

            // Only a non-negative ID present in the module dictionary is looked up, so the
            // placeholder -1 or an unknown ID gives an empty list.
            if (!(moduNodeID >= 0 && dictNodeID4ModuleName != null && dictNodeID4ModuleName.ContainsKey(moduNodeID)))
                return lst;

            IntPtr PtrBinData = IntPtr.Zero;
            //如果该模块是数据中心，获得该数据中心所有数据队列
            int len = ServerSDKManager.serverSDKManager.mModuleManager.GetBinaryData((uint)moduNodeID, "DataQueueList", out PtrBinData, 3000);
            // A positive length is read as a queue list; each queue gets ValueA i + 1 and keeps
            // its data type in ReservedProperty.
            if (len > 0)
            {
                QUALAVEX_DATAQUEUE_LIST stDataQueueList = (QUALAVEX_DATAQUEUE_LIST)Marshal.PtrToStructure(PtrBinData, typeof(QUALAVEX_DATAQUEUE_LIST));

                for (int i = 0; i < stDataQueueList.nCount; i++)
                {
                    QUALAVEX_DATAQUEUE stQueue = stDataQueueList.stDataQueue[i];

                    EnumEntry enumEntry = new EnumEntry();

                    enumEntry.DisplayNameA = "%" + Dorderix.Util.StringUtil.UTF8GetString(stQueue.chszQueueName) + "%";
                    enumEntry.DescriptionA = "%" + Dorderix.Util.StringUtil.UTF8GetString(stQueue.chszQueueName) + "%";//枚举描述
                    enumEntry.ReservedProperty = stQueue.chszDataType;
                    enumEntry.ValueA = i + 1;

                    lst.Add(enumEntry);
                }
            }
            // The buffer is freed whenever the SDK returned one, whether or not its length was
            // positive.
            if (PtrBinData != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(PtrBinData);
            }


            // The placeholder with ValueA 0 goes first only when at least one queue exists.
            if (lst.Count > 0)
            {
                EnumEntry enumEntry = new EnumEntry();
                enumEntry.DisplayNameA = strChoice;
                enumEntry.DescriptionA = strChoice;
                enumEntry.ValueA = 0;

                lst.Insert(0, enumEntry);
            }
            return lst;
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

        private void SelectedChangedCmdExecute()
        {
            if (IsUnConnect())
            {
                return;
            }

            string value = Value;

            // OldValue is updated even if the send fails; PreExecuteRun runs for any non-negative
            // result, and listeners are told of every changed value.
            if (OldValue != value)
            {
                int ret = SetParamUnit();
                OldValue = value;
                if (ret >= 0)
                    PreExecuteRun();

                if (OnSelectedChanged == null) return;
                    EventArgs args = new EventArgs();
                OnSelectedChanged(this, args);
            }
        }

        /// <summary>
        /// Builds "ID+moduleName" for the selected ID: ID 5 whose module name is "Mod" gives
        /// "5+Mod". The placeholder -1, or an ID missing from the dictionary, gives an empty
        /// string. Reading EnumEntrysA here re-queries the SDK and refills the dictionary first.
        /// </summary>
        private string CurValue2Value()
        {
            string value = string.Empty;

            IList elst = EnumEntrysA;

            if (elst != null)
            {
                foreach (EnumEntry item in elst)
                {
                    if (item.ValueA > -1 && item.ValueA == this.CurValueA && dictNodeID4ModuleName.ContainsKey(item.ValueA))
                    {
                        value = item.ValueA + "+" + dictNodeID4ModuleName[item.ValueA];
                        break;
                    }
                }
            }
            return value;

        }

        /// <summary>
        /// Parses the text before the last '+' as the ID, so "5+Mod" gives 5. Null or blank text,
        /// or a null module list, gives 0. Text without '+' makes Substring throw, which
        /// GetParamUnit's inner handler reports.
        /// </summary>
        private int Value2CurValue(string value)
        {
            int curvalue = 0;

            IList elst = EnumEntrysA;

            if (elst != null && !string.IsNullOrWhiteSpace(value))
            {

                string subStr = value.Substring(0, value.LastIndexOf('+'));

                curvalue = Convert.ToInt32(subStr);
            }


            return curvalue;
        }

        public override int SetParamUnit()
        {
            // With nothing selected Value is empty, and the empty text is sent as it is.
            string value = Value;
            return SetParamUnitByZmq(value);
        }

        /// <summary>
        /// 重载，向SDK获取
        /// </summary>
        public override int GetParamUnit()
        {
            // When the module's stored text differs from Value, it becomes both OldValue and the
            // new selection through Value2CurValue. Failures there are shown and logged but still
            // return 0. A failure reading the parameter sets the error state and returns -1.
            MyItemState = ItemState.Normal;
            string result = string.Empty;
            VmModule module = GetVmModule();
            try
            {
                if (module != null)
                {
                    result = module.Params[Name];
                }
                string getValue = result;
                string curValue = Value;
                try
                {
                    if (curValue != getValue)
                    {
                        OldValue = getValue;
                        Value = getValue;
                    }
                }
                catch (Exception ex)
                {
                    string str = AppLocalizationService.GetLang("Lang_ParamGet");
                    DorderixMessageBox.Show(str + ex.Message, MessageIcons.ERROR);
                    LogHelper.Error("获取失败！！！！！名称：" + Name + " des:" + Description + "  获取值:" + result);
                }
                return 0;
            }
            catch (Exception)
            {
                MyItemState = ItemState.Error;
                return -1;
            }
        }

    }
}
