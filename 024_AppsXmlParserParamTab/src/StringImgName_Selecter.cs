/*
 * Image-naming rule selector. The rule is an int NameType (0 for index, 1 for time, 2 for none)
 * that serves as Value, while the time format is stored separately under ComName plus Format in
 * the AlgorithmTabRoot user string data. Each change to the name type, time format, current value
 * or ImgNameType rebuilds ImgName, a preview wrapped in percent signs. GenerateImgName builds that
 * preview from a localized prefix, xxx, an optional OK or NG suffix read from the sibling
 * ImageSaveTrigger and ImageSaveCondition nodes, and an index or timestamp suffix.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Apps.Localization;
using VM.Controls;
using VM.Core;
using Apps.Log;
using Apps.Data;
using Apps.BaseData;
using Mvvm.Commands;
using Apps.Interface;
using System.Collections.ObjectModel;
using VMControls.Interface;
using VMControls.BaseInterface;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// 命名规则选择选项数据模型
    /// </summary>
    public class StringImgName_Selecter : ButtonSelecter
    {
        /// <summary>
        /// 枚举项分别对应的种类
        /// </summary>
        private const int NAME_TYPE_INDEX = 0;
        private const int NAME_TYPE_TIME = 1;
        private const int NAME_TYPE_NONE = 2;

        /// <summary>
        /// Collapsed by default. It becomes Visible only while NameType is NAME_TYPE_TIME.
        /// </summary>
        private System.Windows.Visibility timeVisibility = System.Windows.Visibility.Collapsed;
        private string imgName;
        public string CurValue;
        public string ImgNameType;
        public string DefaultValue;
        public int Length;
        public int NameType;
        public ObservableCollection<object> EnumEntrysNameType;

        /// <summary>
        /// 时间格式是否已读取
        /// </summary>
        private bool bInitFormat = false;
        /// <summary>
        /// Loaded lazily on the first read of TimeFormatA.
        /// </summary>
        private int TimeFormat = 0;

        private const int TIME_FORMAT_0 = 0;
        private const int TIME_FORMAT_1 = 1;
        private const int TIME_FORMAT_2 = 2;
        private const int TIME_FORMAT_3 = 3;
        public ObservableCollection<object> EnumEntrysTimeFormat;

        public bool IgnoreInfix;

        #region 属性

        /// <summary>
        /// 保存是否按条件保存
        /// </summary>
        public bool IsSaveTrigger { get; set; }

        /// <summary>
        /// 存图条件触发
        /// </summary>
        public int TriggerCondition { get; set; }

        public string ImgNameTypeA
        {
            get
            {
                return ImgNameType;
            }
            set
            {
                ImgNameType = value;
                OnPropertyChanged("ImgNameType");
                ImgName = "%" + GenerateImgName() + "%";
            }
        }
        public int NameTypeA
        {
            get
            {
                return NameType;
            }
            set
            {
                if (NameType != value)
                {
                    NameType = value;
                    // Choosing time naming shows the time-format picker, and any other choice
                    // hides it.
                    if (NameType == NAME_TYPE_TIME)
                    {
                        TimeVisibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        TimeVisibility = System.Windows.Visibility.Collapsed;
                    }

                    ImgName = "%" + GenerateImgName() + "%";
                    OnPropertyChanged("NameTypeA");
                }
            }
        }
        public int TimeFormatA
        {
            get
            {
                // The flag is set before the read, so a failed read is not retried. A null stored
                // string converts to 0.
                if (!bInitFormat)
                {
                    bInitFormat = true;
                    MyItemState = ItemState.Normal;
                    try
                    {
                        AlgorithmTabRoot algTab = GetTopBaseNode() as AlgorithmTabRoot;
                        IUserStringData algUserStringData = algTab.UserStringData;
                        if (algUserStringData != null)
                        {
                            string str = algUserStringData[ComName + "Format"];
                            TimeFormat = Convert.ToInt32(str);
                        }
                    }
                    catch
                    {
                        MyItemState = ItemState.Error;
                        OnGetValueCompleted(false);
                    }
                    OnGetValueCompleted(true);
                }
                return TimeFormat;
            }
            set
            {
                if (TimeFormat != value)
                {
                    // Setting a value marks the format as loaded, so a later get does not replace
                    // the user's choice with the stored one.
                    if (!bInitFormat)
                        bInitFormat = true;
                    TimeFormat = value;
                    ImgName = "%" + GenerateImgName() + "%";
                    OnPropertyChanged("TimeFormatA");
                }
            }
        }
        public Visibility TimeVisibility
        {
            get
            {
                return timeVisibility;
            }
            set
            {
                if (timeVisibility != value)
                {
                    timeVisibility = value;
                    OnPropertyChanged("TimeVisibility");
                }
            }
        }
        public ObservableCollection<object> EnumEntrysTimeFormatA
        {
            get
            {
                return EnumEntrysTimeFormat;
            }
            set
            {
                if (EnumEntrysTimeFormat != value)
                {
                    EnumEntrysTimeFormat = value;
                }
            }
        }
        public string ImgName
        {
            get
            {
                // The getter always rebuilds the preview, so a string assigned through the setter
                // lasts only until the next read. Timestamps come from DateTime.Now, so each read
                // can differ.
                imgName = "%" + GenerateImgName() + "%";
                return imgName;
            }
            set
            {
                imgName = value;
                OnPropertyChanged("ImgName");
            }

        }
        public ObservableCollection<object> EnumEntrysNameTypeA
        {
            get
            {
                return EnumEntrysNameType;
            }
            set
            {
                if (EnumEntrysNameType != value)
                {
                    EnumEntrysNameType = value;
                }
            }
        }
        override public string CurValueA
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
                    ImgName = "%" + GenerateImgName() + "%";
                }
            }
        }
        public string DefaultValueA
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
        public int LengthA
        {
            get
            {
                return Length;
            }
            set
            {
                Length = value;
            }
        }
        /// <summary>
        /// Value is NameTypeA as text, such as "1" for time naming.
        /// </summary>
        override public string Value
        {
            get
            {
                // 这里修改为将当前xml中的变量保存的内容转变为UI控件子对象的【影响COutputEx2的名称】
                return GenerateNameRule();
            }
            set
            {
                // 这里修改为将UI的object子对象的值【例如名称】设置到xml中 【影响COutputEx2的名称】
                AnalyseNameRule(value);
            }
        }
        private void AnalyseNameRule(string value)
        {
            // Blank input leaves the rule as it is. For non-numeric text, the catch falls back to
            // NAME_TYPE_NONE, so "abc" gives 2. A number outside 0 to 2 is kept and adds no suffix
            // to the preview.
            if (!String.IsNullOrWhiteSpace(value))
            {
                //文件路径的命名规则
                try
                {
                    NameTypeA = Convert.ToInt32(value);
                }
                catch (Exception)
                {
                    NameTypeA = NAME_TYPE_NONE;
                }
            }
        }

        private string GenerateNameRule()
        {
            StringBuilder result = new StringBuilder();
            result.Append(NameTypeA.ToString());
            return result.ToString();
        }
        /// <summary>
        /// 生成图像名称规则字符【NameType_TimeFormatType】
        /// </summary>
        /// <returns></returns>
        public string GenerateImgName()
        {
            StringBuilder result = new StringBuilder();
            string exampleStr = AppLocalizationService.GetLang("Lang_Eg");
            result.Append(exampleStr);
            result.Append("xxx");
            // The trigger fields are refreshed from the sibling nodes before each build.
            getSaveTriggerConditon();
            if (IsSaveTrigger)
            {
                // Conditions 0 and 1 add _OK, 2 adds _NG, and any other value adds nothing.
                if (TriggerCondition == 0 || 1 == TriggerCondition)
                    result.Append("_OK");
                else if (2 == TriggerCondition)
                    result.Append("_NG");
            }
            // For example, index naming with the trigger off gives the prefix, then xxx_01. Time
            // format 1 appends an underscore and the time in the yyyy_MM_dd_HH_mm_ss_fff pattern.
            if (NameTypeA == NAME_TYPE_INDEX)
                result.Append("_01");
            else if (NameTypeA == NAME_TYPE_TIME)
            {
                if (TimeFormatA == TIME_FORMAT_0)
                {
                    result.Append("_" + DateTime.Now.ToString("yyyyMMddHHmmssfff"));
                }
                else if (TimeFormatA == TIME_FORMAT_1)
                {
                    result.Append("_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff"));
                }
                else if (TimeFormatA == TIME_FORMAT_2)
                {
                    result.Append("_" + DateTime.Now.ToString("yyyy_MM_dd HH_mm_ss_fff"));
                }
                else if (TimeFormatA == TIME_FORMAT_3)
                {
                    result.Append("_" + DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss.fff"));
                }
            }

            return result.ToString();
        }

        private void getSaveTriggerConditon()
        {
            // GetParentNode(2) must return a Tab. The found nodes are read as the project's
            // Boolean and Enumeration item types.
            Tab t = GetParentNode(2) as Tab;
            object primaryOutPut = t.FindBaseNodeByName("ImageSaveTrigger");
            if (primaryOutPut != null)
            {
                IsSaveTrigger = (primaryOutPut as Boolean).CurValueA;
            }
            primaryOutPut = t.FindBaseNodeByName("ImageSaveCondition");
            if (primaryOutPut != null)
            {
                TriggerCondition = (primaryOutPut as Enumeration).CurValueA;
            }
        }
        #endregion 属性

        #region 按钮命令
        public ICommand ValueChangedCommand
        {
            get
            {
                if (_ValueChangedCommand == null)
                    _ValueChangedCommand = new DelegateCommand(ValueChangedCmdExecute);
                return _ValueChangedCommand;
            }
        }
        private void ValueChangedCmdExecute()
        {
            if (IsUnConnect()) return;
            string newValue = Value;
            // Acts only on a change. OldValue is updated even when SetParamUnit returns a negative
            // result, which also skips the pre-run.
            if (OldValue != newValue)
            {
                int ret = SetParamUnit();

                OldValue = newValue;
                if (ret >= 0)
                    PreExecuteRun();
            }
        }

        private DelegateCommand _ValueChangedCommand = null;

        public ICommand TimeFormatChangedCommand
        {
            get
            {
                if (_TimeFormatChangedCommand == null)
                    _TimeFormatChangedCommand = new DelegateCommand(TimeFormatChangedCmdExecute);
                return _TimeFormatChangedCommand;
            }
        }
        private void TimeFormatChangedCmdExecute()
        {
            if (IsUnConnect()) return;
            // Reading TimeFormatA here may trigger the lazy load before the value is written back
            // under the same ComName plus Format key.
            string str = TimeFormatA.ToString();
            MyItemState = ItemState.Normal;
            try
            {
                AlgorithmTabRoot algTab = GetTopBaseNode() as AlgorithmTabRoot;
                IUserStringData algUserStringData = algTab.UserStringData;
                if (algUserStringData != null)
                {
                    algUserStringData[ComName + "Format"] = str;
                }
            }
            catch
            {
                MyItemState = ItemState.Error;
                OnSetValueCompleted(false);
            }
            OnSetValueCompleted(true);
        }
        private DelegateCommand _TimeFormatChangedCommand = null;
        #endregion 按钮命令

        #region 数值相关

        #region 实现父类

        public override int GetParamUnit()
        {
            // Both directions go through the base ByZmq helpers, and the write sends the NameType
            // text built by Value.
            return GetParamUnitByZmq();
        }
        public override int SetParamUnit()
        {
            string newValue = Value;
            return SetParamUnitByZmq(newValue);
        }
        #endregion 实现父类
        #endregion 数值相关
    }
}
