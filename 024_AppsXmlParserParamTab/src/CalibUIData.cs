/*
 * Presents one calibration setting as a bindable node. It reads an entry list, the current
 * selection (a string) and a rotation/translation matrix object from property paths made by
 * appending fixed suffixes to Name, and writes the selection back when the user changes it.
 * GetParamValue fills these through the notifying setters so bound controls refresh, then raises a
 * change for CalibData, which re-reads the whole node under Name. SelectedChangedCmdExecute
 * compares Value with OldValue, so an unchanged selection is not written again.
 */
using System;
using System.Collections.ObjectModel;

using Apps.Data;
using Apps.BaseData;
using Apps.Localization;
using VM.Controls;
using Apps.BaseData;


namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// 标定数据UI特殊控件
    /// </summary>
    public class CalibUIData : NameValueItem
    {
        /// <summary>当前值</summary>
        public string CurValue = null;
        /// <summary>默认值</summary>
        public string DefaultValue = null;
        /// <summary>
        /// Cache of the selectable entries; the EnumEntrysA getter replaces it on each read, so
        /// assigning this field directly only lasts until the next get.
        /// </summary>
        public ObservableCollection<object> EnumEntrys = null;
        //旋转矩阵与平移矩阵
        public object CalibMat = null;

        /// <summary>枚举列表，可绑定UI使用</summary>
        public virtual ObservableCollection<object> EnumEntrysA
        {
            get
            {
                // EnumName always contains its fixed suffix, even when Name is null, so this test
                // always passes and every get re-reads and overwrites EnumEntrys.
                if (!string.IsNullOrEmpty(EnumName))
                {
                    // The cast throws InvalidCastException when the returned object is not an
                    // ObservableCollection<object>; a null result passes through as null.
                    return EnumEntrys = (ObservableCollection<object>)Operation.GetPropertyValueByName(EnumName);
                }
                return EnumEntrys;
            }
            set
            {
                // Reference comparison: assigning the same collection instance again raises no
                // change notice.
                if (EnumEntrys != value)
                {
                    EnumEntrys = value;
                    OnPropertyChanged("EnumEntrysA");
                }
            }
        }

        /// <summary>旋转矩阵与平移矩阵，可绑定UI使用</summary>
        public virtual object CalibMatA
        {
            get
            {
                if (!string.IsNullOrEmpty(MatEnumNameA))
                {
                    // As with the entry list, MatEnumNameA always carries its suffix, so the
                    // matrix object is fetched anew on every get.
                    return CalibMat = Operation.GetPropertyValueByName(MatEnumNameA);
                }
                return CalibMat;
            }
            set
            {
                // Object != compares references, so a value type fetched again arrives as a new
                // boxed copy and always counts as a change, even when its contents are equal.
                if (CalibMat != value)
                {
                    CalibMat = value;
                    OnPropertyChanged("CalibMatA");
                }
            }
        }

        /// <summary>当前值，可绑定UI使用</summary>
        public virtual string CurValueA
        {
            get
            {
                return CurValue;
            }
            set
            {
                // String != compares text, so setting the same text, such as "A" over "A", raises
                // no notice.
                if (CurValue != value)
                {
                    CurValue = value;
                    OnPropertyChanged("CurValueA");
                }
            }
        }

        /// <summary>默认值，可绑定UI使用</summary>
        public string DefaultValueA
        {
            get
            {
                return DefaultValue;
            }
            set
            {
                // No equality test here: every assignment notifies, even with the same text.
                DefaultValue = value;
                OnPropertyChanged("DefaultValueA");
            }
        }
        /// <summary>值，作为NameValueItem对象供UI使用</summary>
        public override string Value
        {
            get
            {
                return CurValueA.ToString();
            }
            set
            {
                // Null, empty or whitespace input is ignored, so clearing the box keeps the
                // previous selection instead of writing an empty one.
                if (string.IsNullOrWhiteSpace(value)) return;

                CurValueA = value;
            }
        }

        Mvvm.Commands.DelegateCommand _SelectedChangedCommand = null;
        /// <summary>选择项变化处理命令</summary>
        public System.Windows.Input.ICommand SelectedChangedCommand
        {
            get
            {
                // Created on first access and reused after that; the setter below casts, so
                // assigning an ICommand that is not a DelegateCommand throws InvalidCastException.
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
                // The selection is written to Name + ".CalibInspectionIdA", the same path
                // GetParamValue reads it from. OldValue moves only after this call returns, so if
                // the write throws, the next execution tries again.
                Operation.SetPropertyValueByName(CalibInspectionIdNameA, Value);
                OldValue = Value;
            }
        }
        /// <summary>获取该参数节点的值</summary>
        public override void GetParamValue()
        {
            // Reset first so that a successful read clears an Error left by an earlier failure.
            MyItemState = ItemState.Normal;
            try
            {
                if (!string.IsNullOrEmpty(EnumName))
                {
                    EnumEntrysA = (ObservableCollection<object>)Operation.GetPropertyValueByName(EnumName);
                }
                // The (string) cast throws for a value of another type, which sends control to the
                // catch below; values already loaded above stay in place.
                CurValueA = (string)Operation.GetPropertyValueByName(CalibInspectionIdNameA);
                if (!string.IsNullOrEmpty(MatEnumNameA))
                {
                    CalibMatA = Operation.GetPropertyValueByName(MatEnumNameA);
                }
                // Tells the view to re-evaluate CalibData, whose getter reads Name again, so the
                // details panel matches the values just loaded.
                OnPropertyChanged("CalibData");
            }
            catch (Exception ex)
            {
                MyItemState = ItemState.Error;
                // Completion is reported as failed only on this path; the success path above does
                // not call OnGetValueCompleted.
                OnGetValueCompleted(false);
                //提示
                string strErro = (string)System.Windows.Application.Current.TryFindResource("Lang_ParamGet") ?? "（获取参数）";
                // The message box appears only when showErrorMessageBox is set; the state change and the completion
                // callback happen either way.
                if (showErrorMessageBox) { DorderixMessageBox.Show(strErro + ex.ToString(), MessageIcons.Error); }
            }
        }
        /// <summary>标定详情栏</summary>
        public object CalibData
        {
            get
            {
                // Nothing is cached: each time the binding reads this, Operation is queried again.
                return Operation.GetPropertyValueByName(Name);
            }
        }

        /// <summary>结果参数跳转按钮描述属性名</summary>
        public string ButttonDescriptionA
        {
            get
            {
                // This name has no dot before the suffix, unlike the others; for Name "Cal1" it
                // gives "Cal1CalibResultParametersA".
                return Name + "CalibResultParametersA";
            }
        }
        /// <summary>结果参数跳转按钮命令名属性名</summary>
        public string CommandNameA
        {
            get
            {
                // For Name "Cal1" this gives "Cal1.ShowCalibInfoCommandA".
                return Name + ".ShowCalibInfoCommandA";
            }
        }
        /// <summary>枚举名属性名</summary>
        public string EnumName
        {
            get
            {
                return Name + ".EnumEntrysCalibInspectionIdA";
            }
        }

        /// <summary>旋转矩阵与平移矩阵数据属性名</summary>
        public string MatEnumNameA
        {
            get
            {
                return Name + ".CalibMatA";
            }
        }
        /// <summary>标定检查类型属性名</summary>
        public string CalibInspectionIdNameA
        {
            get
            {
                return Name + ".CalibInspectionIdA";
            }
        }

        /// <summary>串口中使用,标识是否需要初始化</summary>
        public override bool NeedInit
        {
            get
            {
                // Fixed at false for this node type, whatever its state.
                return false;
            }
        }

        /// <summary>是否只读</summary>
        public bool IsReadOnlyFlag = true;
        /// <summary>是否允许修改(绿色字体)</summary>
        public bool IsReadOnlyFlagA
        {
            get { return IsReadOnlyFlag; }
            set
            {
                // Notifies on every set, even when the flag is unchanged.
                IsReadOnlyFlag = value;
                OnPropertyChanged("IsReadOnlyFlagA");
            }
        }
        /// <summary>是否允许修改</summary>
        public bool IsEditable = true;
        /// <summary>是否是滚动条（白色编辑框）</summary>
        public bool IsEditableA
        {
            get { return IsEditable; }
            set
            {
                IsEditable = value;
                OnPropertyChanged("IsEditableA");
            }
        }
        /// <summary>请选择</summary>
        public string strChoice = (string)System.Windows.Application.Current.TryFindResource("Lang_PlzChoose") ?? "请选择";
    }
}
