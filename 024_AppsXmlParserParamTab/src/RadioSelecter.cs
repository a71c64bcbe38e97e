/*
 * Radio-button parameter items that store the chosen option as an int and expose it through Value
 * as its decimal string. The base class writes each change through SetUserData, except during a
 * default reset, and keeps the previous choice in OldTmpValue. Its command pushes the choice with
 * SetParamUnit and, when that succeeds, calls PreExecuteRun. RadioSelecterEx3 and RadioSelecterEx2
 * instead read and write the entry for Name in the AlgorithmTabRoot user string data. Ex3 skips a
 * write whose value matches OldValue, while Ex2 writes every time.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

using Apps.Localization;
using VM.Controls;
using Mvvm.Commands;
using Apps.Log;
using Apps.Data;
using System.Collections.ObjectModel;
using VMControls.BaseInterface;
using VMControls.Interface;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// 单个选项数据模型
    /// </summary>
    public class RadioSelecter : NameValueItem, IGroupRunParam
    {
        public int CurValue;
        /// <summary>
        /// Stays -1 until the first real change.
        /// </summary>
        public int OldTmpValue = -1;
        public int DefaultValue;
        public ObservableCollection<object> EnumEntrys;

        /// <summary>
        /// 是否已经初始化
        /// </summary>
        private bool isSet = true;

        #region 属性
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
                    // isSet is false only inside SetDefaultValue, so a default reset does not
                    // write user data.
                    if (isSet)
                        SetUserData(value.ToString());
                    // The old value is saved before being overwritten. For example, going from 2
                    // to 5 leaves OldTmpValue at 2.
                    OldTmpValue = CurValue;
                    CurValue = value;
                    OnPropertyChanged("CurValueA");
                }
            }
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

        protected override void SetDefaultValue()
        {
            // isSet is turned off around the assignment. If DefaultValue already equals CurValue,
            // the setter does nothing at all.
            isSet = false;
            CurValueA = DefaultValue;
            isSet = true;
        }
        override public string Value
        {
            get
            {
                return CurValueA.ToString();
            }
            set
            {
                int ov;
                // Non-numeric text is ignored. For example, "abc" leaves CurValueA unchanged.
                if (int.TryParse(value, out ov))
                {
                    CurValueA = ov;
                }
            }
        }
        public ObservableCollection<object> EnumEntrysA
        {
            get
            {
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

        public ICommand ValueChangedCommand
        {
            get
            {
                if (_ValueChangedCommand == null)
                    _ValueChangedCommand = new DelegateCommand<object>(ValueChangedCmdExecute);
                return _ValueChangedCommand;
            }
        }

        private void ValueChangedCmdExecute(object e)
        {
            if (IsUnConnect()) return;
            // The argument must be a boxed int, or the cast throws.
            CurValueA = (int)e;
			
             int ret = SetParamUnit();
            // A negative result from SetParamUnit skips the pre-run.
            if (ret >= 0)
                PreExecuteRun();
        }

        #endregion 属性

        string IGroupRunParam.DisplayForGroupType
        {
            // Group display is not supported: both members return null.
            get { return null; }
        }

        IDecorate IGroupRunParam.SupportDisplayForGroupData()
        {
            return null;
        }

		#region 属性获取方法及事件

		/// <summary>
		/// Returns null when the top node is not an AlgorithmTabRoot, and callers then skip the
		/// read or write.
		/// </summary>
		protected VMControls.BaseInterface.IParamsConfig GetConfig()
		{
            AlgorithmTabRoot root = GetTopBaseNode() as AlgorithmTabRoot;
            if (root == null)
                return null;
            return root.UserStringData;
		}
		#endregion

		#region 命令

		private DelegateCommand<object> _ValueChangedCommand;

        #endregion

    }

    public class RadioSelecter3 : RadioSelecter
    {
    }

    public class RadioSelecterEx3 : RadioSelecter
    {
        /// <summary>
        /// Reports RadioSelecter3 so it shares that item's view.
        /// </summary>
        public override string DisplayType {  get => "RadioSelecter3"; }
        public override string Value
        {
            get
            {
                return CurValueA.ToString();
            }
            set
            {
                // Blank input is ignored. Other non-numeric text makes Convert.ToInt32 throw,
                // unlike the TryParse in the base class.
                if (String.IsNullOrWhiteSpace(value)) return;
                int ov = Convert.ToInt32(value);
                if (ov != CurValueA) 
                    CurValueA = ov;
            }
        }

        #region 实现父类

        public override int GetParamUnit()
        {
            MyItemState = ItemState.Normal;
            string str = string.Empty;
            // The value is keyed by Name in the root user string data. An empty or missing string
            // marks the item as Error and returns -1.
            IParamsConfig config = GetConfig();
            if (config != null)
            {
                str = ((IUserStringData)config)[Name];
            }
            if (!string.IsNullOrEmpty(str))
            {
                string newValue = str;
                try
                {
                    Check(newValue);
                    // Compares strings. For example, stored "05" differs from the current "5", so
                    // it is assigned, and Value then reads back "5".
                    if (Value != newValue)
                    {
                        // OldValue is set before Value, so a later SetParamUnit with the same
                        // string takes the early return.
                        OldValue = newValue;
                        Value = newValue;
                    }
                }
                catch (Exception ex)
                {
                    string info = AppLocalizationService.GetLang("Lang_ParamGet");
                    DorderixMessageBox.Show(info + ex.Message, MessageIcons.Failure, false);
                    LogHelper.Error("获取失败！！！！！" + "名称：" + this.Name + " des:" + Description + "  获取值:" + str);
                }
                // Returns 0 even when Check or the assignment threw, after showing the message and
                // logging.
                return 0;
            }
            else
            {
                MyItemState = ItemState.Error;
                return -1;
            }
        }
        public override int SetParamUnit()
        {
            string value = Value;
            if (String.IsNullOrWhiteSpace(value))
            {
                MyItemState = ItemState.Error;
                return -2;
            }

            // Ex3 skips the write when nothing changed. It returns 0 without raising a completion
            // event.
            if (value == OldValue)
            {
                return 0;
            }
            MyItemState = ItemState.Normal;
            try
            {
                IParamsConfig config = GetConfig();
                if (config != null)
                {
                    ((IUserStringData)config)[Name] = value;
                }
            }
            catch
            {
                MyItemState = ItemState.Error;
                OnSetValueCompleted(false);
                return -2;
            }
            OldValue = value;
            OnSetValueCompleted(true);
            return 0;
        }

        #endregion

    }
    public class RadioSelecterEx2 : RadioSelecter
    {
        public override string DisplayType { get => "RadioSelecter"; }
        public override string Value
        {
            get
            {
                return CurValueA.ToString();
            }
            set
            {
                // No blank check here: Convert.ToInt32 turns a null string into 0, and an empty
                // string throws.
                int ov = Convert.ToInt32(value);
                if (ov != CurValueA) 
                    CurValueA = ov;
            }
        }

        #region 实现父类
        public override int GetParamUnit()
        {
            MyItemState = ItemState.Normal;
            string str = string.Empty;
            IParamsConfig config = GetConfig();
            if (config != null)
            {
                str = ((IUserStringData)config)[Name];
            }
            if (!string.IsNullOrEmpty(str))
            {
                string newValue = str;
                try
                {
                    Check(newValue);
                    if (Value != newValue)
                    {
                        OldValue = newValue;
                        Value = newValue;
                    }
                }
                catch (Exception ex)
                {
                    string info = AppLocalizationService.GetLang("Lang_ParamGet");
                    DorderixMessageBox.Show(info + ex.Message, MessageIcons.Failure, false);
                    LogHelper.Error("获取失败！！！！！" + "名称：" + this.Name + " des:" + Description + "  获取值:" + str);
                }
                return 0;
            }
            else
            {
                MyItemState = ItemState.Error;
                return -1;
            }
        }
        /// <summary>
        /// Unlike Ex3, there is no OldValue shortcut, so every call writes and raises a completion
        /// event.
        /// </summary>
        public override int SetParamUnit()
        {
            string value = Value;
            if (String.IsNullOrWhiteSpace(value))
            {
                MyItemState = ItemState.Error;
                return -2;
            }
            MyItemState = ItemState.Normal;
            try
            {
                IParamsConfig config = GetConfig();
                if (config != null)
                {
                    ((IUserStringData)config)[Name] = value;
                }
            }
            catch
            {
                MyItemState = ItemState.Error;
                OnSetValueCompleted(false);
                return -2;
            }
            OldValue = value;
            OnSetValueCompleted(true);
            return 0;
        }

        #endregion
    }
}
