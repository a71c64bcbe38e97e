/*
 * Models one enumeration entry as a BaseNode. Public fields hold the node's values, and the
 * A-suffixed properties expose them for binding; some of those properties raise PropertyChanged
 * and some do not. Entries can nest through EnumEntrys, and FullName joins the display names of an
 * entry and its EnumEntry ancestors with dots. A command created on first use routes clicks to the
 * OnItemClicked event. EnumEntryLx is a lighter form with similar fields and no change
 * notification.
 */
using System.Collections.ObjectModel;
using Dorderix.Xml;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows;
using Mvvm.Commands;
using Apps.Localization;
using Apps.Interface;

namespace Apps.XmlParser.ParamTab
{
    public class EnumEntry : BaseNode, INotifyPropertyChanged
    {
        #region   成员
        public object ReservedProperty { get;set; }
        public string Description;
        [XmlMarkAttribute(true)]
        public string Name;
        [XmlMarkAttribute(true)]
        public string NameSpace;
        public string DisplayName;
        public int Value;
        public string StrValue;
        public ObservableCollection<object> EnumEntrys;
        #endregion
        /// <summary>
        /// Assigns the list only when the reference differs, and raises no PropertyChanged.
        /// </summary>
        public ObservableCollection<object> EnumEntrysA
        {
            get { return this.EnumEntrys; }
            set
            {
                if (this.EnumEntrys != value)
                {
                    this.EnumEntrys = value;
                }
            }
        }       
        public string NameA
        {
            get { return this.Name; }
            set { 
                this.Name = value;
                this.OnPropertyChanged("NameA"); 
            }
        }
        public bool IsVisibleA
        {
            get { return this.IsVisible; }
            set { 
                this.IsVisible = value;
                this.OnPropertyChanged("IsVisibleA");
            }
        }
        public string NameSpaceA
        {
            get { return this.NameSpace; }
            set
            {
                this.NameSpace = value;
                this.OnPropertyChanged("NameSpaceA");
            }
        }        
        /// <summary>
        /// DescriptionA and DisplayNameA write their fields without raising PropertyChanged.
        /// </summary>
        public string DescriptionA
        {
            get { return this.Description; }
            set {
                this.Description = value;
            }
        }
        public string DisplayNameA
        {
            get
            {
                return this.DisplayName;
            }
            set
            {
                this.DisplayName = value;
            }
        }

        /// <summary>
        /// Read-only; it asks AppLocalizationService.GetLang for DisplayName on every read and has
        /// no change notification of its own.
        /// </summary>
        public string DisplayNameALang
        {
            get { return AppLocalizationService.GetLang(this.DisplayName); }
        }
        public int ValueA
        {
            get { return this.Value; }
            set { this.Value = value; OnPropertyChanged("ValueA"); }
        }
        public string StrValueA
        {
            get { return this.StrValue; }
            set { this.StrValue = value; OnPropertyChanged("StrValueA"); }
        }

        
        #region notify
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; callers pass the A-suffixed
        /// property names.
        /// </summary>
        protected virtual void OnPropertyChanged(string proName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(proName));
            }
        }
        #endregion

        private DelegateCommand<object> _ClickCommand = null;
        /// <summary>
        /// Creates the DelegateCommand on the first read and returns that same instance afterwards,
        /// bound to ClickCmdExecute.
        /// </summary>
        public ICommand OnItemClickCommand
        {
            get
            {
                if (_ClickCommand == null)
                    this._ClickCommand = new DelegateCommand<object>(ClickCmdExecute);
                return _ClickCommand;
            }
        }
        public delegate void ItemClickHandler(object param);
        public event ItemClickHandler OnItemClicked;
        /// <summary>
        /// Passes the command parameter on to OnItemClicked; with no subscriber nothing happens.
        /// </summary>
        public void ClickCmdExecute(object e)
        {
            if(OnItemClicked!=null)
                this.OnItemClicked(e);
        }

        public override string ToString()
        {
            return DisplayName;
        }
        /// <summary>
        /// Prefixes display names while walking up through EnumEntry parents and stops at the first
        /// parent that is not one. For example, entry B under entry A, which sits under a
        /// non-EnumEntry node, gives A.B.
        /// </summary>
        public string FullName
        {
            get 
            {
                string FullName = DisplayNameA;
                BaseNode bnParent = GetParentNode() as BaseNode;
                while (bnParent!=null)
                {
                    if(bnParent is EnumEntry)
                    {
                        FullName = (bnParent as EnumEntry).DisplayNameA+"."+FullName;
                         bnParent = (bnParent as EnumEntry).GetParentNode() as BaseNode;
                    }
                    else
                    {
                        break;
                    }
                }
                return FullName;
             }
        }

        /// <summary>
        /// Defaults to true; IsVisibleA reads and writes it and raises PropertyChanged for
        /// IsVisibleA.
        /// </summary>
        public bool IsVisible = true;

    }


    /// <summary>
    /// Holds a description, a display name, and int and string values, with plain pass-through
    /// properties and no change notification; ToString gives DisplayName.
    /// </summary>
    public class EnumEntryLx : BaseNode
    {
        #region   成员
        public string Description;
        public string DisplayName;
        public int Value;
        public string StringValue;
        #endregion

        #region 属性
        public string DescriptionA
        {
            get { return this.Description; }
            set { this.Description = value; }
        }
        public string DisplayNameA
        {
            get { return this.DisplayName; }
            set { this.DisplayName = value; }
        }
        public int ValueA
        {
            get { return this.Value; }
            set { this.Value = value; }
        }
        public string StringValueA
        {
            get { return this.StringValue; }
            set { this.StringValue = value; }
        }
        #endregion

        public override string ToString()
        {
            return DisplayName;
        }
    }

}
