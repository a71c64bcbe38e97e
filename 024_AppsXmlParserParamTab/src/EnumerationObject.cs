/*
 * Binds an integer current value, chosen from a described entry list, to a combo box. The list is
 * fetched from the property named in EnumName, and the value is read under Name. GetParamValue
 * loads the list, then the value. When a device is connected and Value differs from OldValue,
 * SelectedChangedCmdExecute writes through SetParamUnit and calls PreExecuteRun on a non-negative
 * result. The add, edit and delete command names and the Nozzle trigger are only stored and
 * announced for the view.
 */
using System;

using System.Collections;
using System.ComponentModel.DataAnnotations;

using Apps.Localization;
using VM.Controls;
using Apps.Data;
using Apps.BaseData;


namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// 带描述的枚举型参数
    /// </summary>
    public class EnumerationObject : NameValueItem
    {
        /// <summary>
        /// Cached entry list, overwritten by the EnumEntrysA getter whenever EnumName is set.
        /// </summary>
        public IList EnumEntrys = null;

        /// <summary>当前值, 与ComboBox绑定</summary>
        public int CurValue;
        /// <summary>默认值</summary>
        public int DefaultValue;

        /// <summary>与Nozzle联动的ComboBox</summary>
        public string NozzleIndexTrigger;
        /// <summary>枚举列表属性名</summary>
        public string EnumName;
        /// <summary>删除按钮命令名</summary>
        public string DeleteCommandName;
        /// <summary>增加按钮命令名</summary>
        public string AddCommandName;
        /// <summary>编辑按钮命令名</summary>
        public string EditCommandName;

        /// <summary>可绑定UI使用-枚举列表</summary>
        public virtual IList EnumEntrysA
        {
            get
            {
                // EnumName is a plain field here and can be null or empty; in that case the getter
                // returns the cached list without querying.
                if (!string.IsNullOrEmpty(EnumName))
                {
                    // The IList cast throws InvalidCastException for other types; null passes
                    // through.
                    return EnumEntrys = (IList)Operation.GetPropertyValueByName(EnumName);
                }
                return EnumEntrys;
            }
            set
            {
                // Reference comparison: assigning the same list instance again raises no notice.
                if (EnumEntrys != value)
                {
                    EnumEntrys = value;
                    OnPropertyChanged("EnumEntrysA");
                }
            }
        }

        /// <summary>当前值, 可绑定UI使用</summary>
        public virtual int CurValueA
        {
            get
            {
                return CurValue;
            }
            set
            {
                // Int comparison: setting the same number raises no notice.
                if (CurValue != value)
                {
                    CurValue = value;
                    OnPropertyChanged("CurValueA");
                }
            }
        }
        /// <summary>默认值, 可绑定UI使用</summary>
        public int DefaultValueA
        {
            get
            {
                return DefaultValue;
            }
            set
            {
                // Notifies on every set, with no equality test.
                DefaultValue = value;
                OnPropertyChanged("DefaultValueA");
            }
        }

        /// <summary>与Nozzle联动的ComboBox，可绑定UI使用</summary>
        public string NozzleIndexTriggerA
        {
            get
            {
                return NozzleIndexTrigger;
            }
            set
            {
                // Stored and announced only; this class does not read it.
                NozzleIndexTrigger = value;
                OnPropertyChanged("NozzleIndexTriggerA");
            }
        }

        /// <summary>删除按钮命令名，可绑定UI使用</summary>
        public string DeleteCommandNameA
        {
            get
            {
                return DeleteCommandName;
            }
            set
            {
                DeleteCommandName = value;
                OnPropertyChanged("DeleteCommandNameA");
            }
        }

        /// <summary>增加按钮命令名，可绑定UI使用</summary>
        public string AddCommandNameA
        {
            get
            {
                return AddCommandName;
            }
            set
            {
                AddCommandName = value;
                OnPropertyChanged("AddCommandNameA");
            }
        }

        /// <summary>编辑按钮命令名，可绑定UI使用</summary>
        public string EditCommandNameA
        {
            get
            {
                return EditCommandName;
            }
            set
            {
                EditCommandName = value;
                OnPropertyChanged("EditCommandNameA");
            }
        }


        /// <summary>值, 作为NameValueItem对象供UI使用</summary>
        public override string Value
        {
            get
            {
                // For example, a current value of 2 gives "2".
                return CurValueA.ToString();
            }
            set
            {
                // Blank input is ignored; int.Parse throws FormatException for text such as "abc"
                // and OverflowException outside the int range.
                if (string.IsNullOrWhiteSpace(value)) return;
                CurValueA = int.Parse(value);
            }
        }

        Mvvm.Commands.DelegateCommand _SelectedChangedCommand = null;
        /// <summary>选择项变化处理命令</summary>
        public System.Windows.Input.ICommand SelectedChangedCommand
        {
            get
            {
                // Created once on first access; the setter casts, so assigning an ICommand that is
                // not a DelegateCommand throws.
                if (_SelectedChangedCommand == null) _SelectedChangedCommand = new Mvvm.Commands.DelegateCommand(SelectedChangedCmdExecute);
                return _SelectedChangedCommand;
            }
            set
            {
                _SelectedChangedCommand = (Mvvm.Commands.DelegateCommand)value;
            }
        }
        /// <summary>选择项变化处理函数</summary>
        public void SelectedChangedCmdExecute()
        {
            //未连接相机或控制器
            if (IsUnConnect()) { return; }

            if (OldValue != Value)
            {
                // The result of SetParamUnit decides only whether PreExecuteRun runs; 0 or higher
                // counts as success.
                int flag = SetParamUnit();
                // OldValue moves even when the write fails, so a failed value is not sent again
                // until the selection changes.
                OldValue = Value;
                if (flag >= 0)
                    //执行完成后动作
                    PreExecuteRun();
            }
        }
        /// <summary>获取该参数节点的值</summary>
        public override void GetParamValue()
        {
            // Reset first so that a successful read clears an earlier Error.
            MyItemState = ItemState.Normal;
            try
            {
                if (!string.IsNullOrEmpty(EnumName))
                {
                    // Skipped when EnumName is unset, leaving the cached list unchanged.
                    EnumEntrysA = (IList)Operation
                        .GetPropertyValueByName(EnumName);
                }
                // Unboxing with (int) needs a value boxed as int: a boxed long or a null result
                // throws and lands in the catch below, after the list may already have been
                // replaced.
                CurValueA = (int)Operation
                    .GetPropertyValueByName(Name);
            }
            catch (Exception ex)
            {
                MyItemState = ItemState.Error;
                // Completion is reported only on failure in this method.
                OnGetValueCompleted(false);

                //提示
                string strErro = (string)System.Windows.Application.Current.TryFindResource("Lang_ParamGet") ?? "（获取参数）";
                // The message box is shown only when showErrorMessageBox is set.
                if (showErrorMessageBox) { DorderixMessageBox.Show(strErro + ex.ToString(), MessageIcons.Error); }
            }
        }

        /// <summary>请选择</summary>
        public string strChoice = (string)System.Windows.Application.Current.TryFindResource("Lang_PlzChoose") ?? "请选择";
    }
}
