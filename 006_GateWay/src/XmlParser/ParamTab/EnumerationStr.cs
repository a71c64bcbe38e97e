/*
 * Enumeration parameter holding the selectable entries and the current and default values as
 * strings, with Value mapped onto CurValueA. A selection change runs SelectedChangedCommand. The
 * command sends the value through SetParamUnit only when it differs from OldValue, then raises
 * OnSelectedChanged.
 */
using Apps.Localization;
using Mvvm.Commands;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace GateWay.XmlParser.ParamTab
{
    public class EnumerationStr : NameValueItem
    {

        /// <summary>
        /// enum节点，表示枚举哪些值
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<object> EnumEntrys;

        /// <summary>
        /// 当前值
        /// </summary>
        public string CurValue;

        /// <summary>
        /// 默认值
        /// </summary>
        public string DefaultValue;
        /// <summary>
        /// Blank or whitespace writes are ignored, so the value cannot be cleared through Value.
        /// </summary>
        public override string Value { get => CurValueA?.ToString(); set { if (string.IsNullOrWhiteSpace(value)) return; CurValueA = value; } }

        public override string DisplayType { get => "Enumeration"; set { } }

        public System.Collections.ObjectModel.ObservableCollection<object> EnumEntrysA
        {
            get { return EnumEntrys; }
            set
            {
                if (EnumEntrys != value)
                {
                    EnumEntrys = value;
                    OnPropertyChanged("EnumEntrysA");
                }

            }
        }


        public string CurValueA
        {
            get { return CurValue; }
            set
            {
                // null is stored as "". Setting null while CurValue is "" still passes the
                // inequality check, so the change is raised again with no real change.
                if (CurValue != value)
                {
                    if (value == null)
                    {
                        CurValue = "";
                    }
                    else
                    {
                        CurValue = value;
                    }

                    OnPropertyChanged("CurValueA");
                }

            }
        }


        public string DefaultValueA
        {
            get { return DefaultValue; }
            set
            {
                DefaultValue = value;
                OnPropertyChanged("DefaultValueA");
            }
        }

        /// <summary>
        /// Wraps the inherited AlgorithmIndex and raises the change on every set.
        /// </summary>
        public string AlgorithmIndexA
        {
            get { return AlgorithmIndex; }
            set
            {
                AlgorithmIndex = value;
                OnPropertyChanged("AlgorithmIndexA");
            }
        }


        #region 命令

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

        /// <summary>
        /// When IsUnConnect is true it returns without sending the value or raising the event.
        /// OldValue is updated after SetParamUnit, so choosing the same entry again sends nothing.
        /// </summary>
        public void SelectedChangedCmdExecute()
        {
            if (IsUnConnect())
            {
                return;
            }
            if (OldValue != Value)
            {
                SetParamUnit();
                OldValue = Value;
            }

            if (OnSelectedChanged != null)
            {
                OnSelectedChanged(this, new System.EventArgs());
            }
        }
        public delegate void SelectedChangedHandler(object sender, System.EventArgs e);
        public event SelectedChangedHandler OnSelectedChanged;
    

        #endregion
    }
}
