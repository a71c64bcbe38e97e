/*
 * Radio item for a branch module whose choice, 0 or 1, toggles a list parameter. Setting CurValueA
 * to 0 sends true and 0 to the ModuleInfoList node's ExecuteFunction, and 1 sends false and 1.
 * Other values only raise a notification. GetParamUnit reads the value for Name from the module
 * tag info only when AccessMode allows reading. The command writes back only when Value differs
 * from OldValue.
 */
using System;
using System.Linq;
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

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// 单个选项数据模型
    /// </summary>
    public class RadioSelecter_Branch : NameValueItem
    {
        public int CurValue;
        public int DefaultValue;
        public ObservableCollection<object> EnumEntrys;

        #region 属性
        public int CurValueA
        {
            get
            {
                return CurValue;
            }
            set
            {
                // There is no equality check, so assigning the same 0 or 1 again sends the toggle
                // again.
                CurValue = value;
                //修改数据
                if (CurValue == 0)
                {
                    SetListParamEnable(true, CurValue);
                }
                else if (1 == CurValue)
                {
                    SetListParamEnable(false, CurValue);
                }
                OnPropertyChanged("CurValueA");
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
        override public string Value
        {
            get
            {
                return CurValueA.ToString();
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                    value = CurValueA.ToString();
                // An empty string keeps the current choice. Non-numeric text makes Int32.Parse
                // throw.
                CurValueA = Int32.Parse(value);
            }
        }
        private DelegateCommand<object> _ValueChangedCommand;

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
            CurValueA = (int)e;
            // OldValue is updated after SetParamUnit whatever that returns.
            if (OldValue != Value)
            {
                SetParamUnit();
                OldValue = Value;
            }
        }

        private void SetListParamEnable(bool isEnable, int type)
        {
            // GetParentNode(2) must return a Tab, because t is used without a null check.
            Tab t = GetParentNode(2) as Tab;
            object primaryOutPut = t.FindBaseNodeByName("ModuleInfoList");
            if (primaryOutPut != null)
            {
                // The argument order is the enable flag first, then the choice.
                object[] param ={ isEnable, type };
                (primaryOutPut as IBottomCommand).ExecuteFunction(param);
            }
        }
        #endregion 属性

        #region  数值相关

        override public int GetParamUnit()
        {
            // The check ignores case. For example, "RW" becomes "rw" and passes. A missing or
            // empty AccessMode returns -2.
            if (string.IsNullOrEmpty(AccessMode) || !AccessMode.ToLower().Contains("r"))
            {
                return -2;
            }
            MyItemState = ItemState.Normal;
            MyItemState = ItemState.Normal;
            IUserStringData moduleInfo = GetModuleTagInfo();
            if (moduleInfo == null)
                return -1;

            try
            {
                string str = moduleInfo[Name];
                try
                {
                    // Assigning Value runs the CurValueA setter, so a read also sends the toggle
                    // to ModuleInfoList.
                    OldValue = str;
                    Value = str;
                }
                catch (Exception ex)
                {
                    DorderixMessageBox.Show("(BranchModu_STD GetParam)" + ex.Message, MessageIcons.Failure, false);
                    LogHelper.Error("分支模块获取参数！！！！！" + "名称：" + this.Name + " des:" + Description + "  获取值:" + str);
                }
                // Returns 0 even when the assignment failed and the message was shown. Only a
                // failure of the lookup itself gives Error and -1.
                return 0;
            }
            catch
            {
                MyItemState = ItemState.Error;
                return -1;
            }

        }
        #endregion 数值相关
    }
}
