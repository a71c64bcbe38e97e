/*
 * Provides a selectable list with no server traffic. A selection updates selectedIndex and, when
 * allowed, CurValueA from the chosen EnumEntryLx. A click raises OnClick for whoever subscribed.
 * GetParamUnit reads nothing and returns 0, so EnumEntrysA has to be filled from outside this
 * class.
 */
using Mvvm.Commands;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Xml;

namespace Apps.XmlParser.ParamTab
{
	public class EnumerationLightLx : NameValueItem
    {
        private ObservableCollection<object> EnumEntrys;
        public ObservableCollection<object> EnumEntrysA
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
        public override string DisplayType
        {
            get { return "EnumerationLx"; }
        }

        public override Dorderix.Xml.BaseNode Init(XmlNode node)
        {
            // IsGetShowError is cleared before base.Init parses the node, replacing its initial
            // true.
            IsGetShowError = false;
            base.Init(node);
            return this;
        }
        public string CurValue = "0";
        private int DefaultValue;
        private int EnumCurValue;

        /// <summary>
        /// Raised by ClickCommand with this item as sender and empty EventArgs.
        /// </summary>
        public event EventHandler OnClick;
        /// <summary>
        /// Last index passed to SelectedChangedCommand. It is stored before the connection check,
        /// so even ignored selections update it.
        /// </summary>
        public int selectedIndex;

        public string CurValueA
        {
            get { return CurValue; }
            set
            {
                CurValue = value;
                OnPropertyChanged("CurValueA");
            }
        }

        public int EnumCurValueA
        {
            get { return EnumCurValue; }
            set
            {
                EnumCurValue = value;
                OnPropertyChanged("EnumCurValueA");
            }
        }

        public int DefaultValueA
        {
            get { return DefaultValue; }
            set
            {
                DefaultValue = value;
            }
        }

        public string AlgorithmIndexA
        {
            get
            {
                return AlgorithmIndex;
            }
            set
            {
                AlgorithmIndex = value;
            }
        }
        public override string Value
        {
            get { return CurValueA.ToString(); }
            set
            {
                CurValueA = value;
            }
        }
        public override bool NeedInit
        {
            get { return true; }
        }

        /// <summary>
        /// Read-only view of selectedIndex. It raises no change notification.
        /// </summary>
        public int SelectedIndex
        {
            get { return selectedIndex; }
        }

        /// <summary>
        /// Starts true. While it is false, selections update only selectedIndex.
        /// </summary>
        private bool isTriggerCameraSelectChange = true;
        public bool IsGetShowError = true;
        private DelegateCommand<object> _SelectedChangedCommand = null;
        public ICommand SelectedChangedCommand
        {
            get
            {
                if (_SelectedChangedCommand == null)
                    _SelectedChangedCommand = new DelegateCommand<object>(SelectedChangedCmdExecute);
                return _SelectedChangedCommand;
            }
        }
        private void SelectedChangedCmdExecute(object value)
        {
            if (value == null)
            {
                return;
            }
            // The cast throws if the command parameter is not a boxed int.
            selectedIndex = (int)value;
            if (IsUnConnect() || !isTriggerCameraSelectChange)
            {
                return;
            }

            // Out-of-range indexes, including -1, leave CurValueA unchanged.
            if ((int)value >= 0 && (int)value < EnumEntrysA.Count)
            {
                // CurValueA is only reassigned when the string differs, avoiding a redundant
                // notification.
                if ((EnumEntrysA[(int)value] as EnumEntryLx).StringValueA != CurValueA)
                {

                    CurValueA = (EnumEntrysA[(int)value] as EnumEntryLx).StringValueA;
                }
            }
        }

        protected bool CanClick = true;

        private DelegateCommand _ClickCommand = null;
        public ICommand ClickCommand
        {
            get
            {
                if (_ClickCommand == null)
                    _ClickCommand = new Mvvm.Commands.DelegateCommand(ClickCommandCmdExecute);
                return _ClickCommand;
            }
        }

        private void ClickCommandCmdExecute()
        {
            // Checked because no handler may be attached. With none, the click does nothing.
            if(OnClick != null)
            {
                OnClick.Invoke(this, new EventArgs());
            }        
        }

        public override int GetParamUnit()
        {
            // Reports success without contacting the server, so a tab-wide reread leaves this item
            // as it is.
            return 0;
        }
    }
}
