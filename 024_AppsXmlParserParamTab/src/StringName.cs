/*
 * Holds a naming-rule parameter whose Value text is just an integer name type, and a sample image
 * name built from that rule for display. Setting Value parses the text into NameTypeA, and each
 * type change rebuilds ImgName. The sample is assembled from a localized prefix and "xxx", then an
 * infix, then a suffix. The infix comes from the SaveTrigger and SaveCondition nodes of the
 * enclosing Tab, or from localized module-ID text when IgnoreInfix is set. ValueChangedCommand
 * pushes a changed Value to the parameter unit and, on success, calls PreExecuteRun. EnumEntryStr
 * is a separate bindable list entry with a name, a namespace, a value and a localized display
 * name.
 */
using System.Collections.ObjectModel;
using Apps.Localization;
using System;

namespace Apps.XmlParser.ParamTab
{
    public class StringName : NameValueItem
    {
        /// <summary>
        /// Name-type codes kept in NameType: 0 adds an index suffix, 1 adds a timestamp suffix and
        /// 2 adds none. Code 2 is also used when Value text cannot be parsed.
        /// </summary>
        const int NAME_TYPE_INDEX = 0;
        const int NAME_TYPE_TIME = 1;
        const int NAME_TYPE_NONE = 2;
        public int NameType;
        public ButtonSelecter FileName;
        string imgName;
        /// <summary>
        /// Setting the current value does nothing. Any other value is stored and notified, and then
        /// ImgName is assigned so its own change notification fires and bound views re-read the
        /// sample name for the new type.
        /// </summary>
        public int NameTypeA
        {
            get
            {
                return this.NameType;
            }
            set
            {
                if (NameType == value) return;
                this.NameType = value;
                this.OnPropertyChanged("NameTypeA");
                ImgName = "%" + GenerateImgName() + "%";
            }
        }
        //触发条件
        public int TriggerCondition { set; get; }

        /// <summary>
        /// After the base initialization, the file-name selector is initialized. If its current
        /// value is null or empty, it is seeded with DefaultValueA.
        /// </summary>
        public override void InniterBusiness()
        {
            base.InniterBusiness();
            if (this.FileName != null)
            {
                this.FileName.InniterBusiness();
                if (string.IsNullOrEmpty(this.FileName.CurValueA))
                    this.FileName.CurValueA = this.DefaultValueA;
            }
        }
        public ButtonSelecter FileNameA
        {
            get
            {
                return FileName;
            }
            set
            {
                FileName = value;
                this.OnPropertyChanged("FileNameA");
            }
        }

        /// <summary>
        /// 保存图片名称
        /// </summary>
        public string ImgName { get { imgName = "%" + GenerateImgName() + "%"; return imgName; } set { imgName = value; OnPropertyChanged("ImgName"); } }
        public ObservableCollection<object> EnumEntrys;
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
        public string DefaultValue;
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
        public int Length;
        public int LengthA
        {
            get
            {
                return Length;
            }
            set
            {
                this.Length = value;
            }
        }
        public bool IgnoreInfix;
        /// <summary>
        /// Value is the serialized form of the rule. Get returns NameTypeA as decimal text, and set
        /// parses text back. For example, "1" selects the timestamp type and reads back as "1".
        /// </summary>
        public override string Value
        {
            get
            {
                return GenerateNameRule();
            }
            set
            {
                AnalyseNameRule(value);
            }
        }

        /// <summary>
        /// Null or whitespace text leaves the type unchanged. Text that Convert.ToInt32 rejects,
        /// such as "abc", sets type 2. Numbers outside 0–2 are stored as they are and give no
        /// suffix in GenerateImgName.
        /// </summary>
        void AnalyseNameRule(string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                try
                {
                    NameTypeA = Convert.ToInt32(value);
                }
                catch
                {
                    NameTypeA = NAME_TYPE_NONE;
                }
            }
        }

        string GenerateNameRule()
        {
            return NameTypeA.ToString();
        }

        /// <summary>
        /// 释放保存
        /// </summary>
        public bool IsSaveTrigger { set; get; }
        /// <summary>
        /// Builds the sample name step by step. For example, with IgnoreInfix false, SaveTrigger
        /// true, SaveCondition 2 and name type 0, the text becomes prefix + "xxx", then "_NG_" is
        /// appended, then "_01", giving prefix + "xxx_NG__01".
        /// </summary>
        string GenerateImgName()
        {
            string imgName = AppLocalizationService.GetLang("Lang_Eg");
            imgName += "xxx";
            if (!IgnoreInfix)
            {
                // Reloads IsSaveTrigger and TriggerCondition from the Tab before they are read, so
                // the sample follows the current settings.
                getSaveTriggerConditon();
                if (IsSaveTrigger)
                {
                    // Conditions 0 and 1 append "_OK_", 2 appends "_NG_", and any other value
                    // appends nothing.
                    if (0 == TriggerCondition || 1 == TriggerCondition) imgName += "_OK_";
                    else if (2 == TriggerCondition) imgName += "_NG_";
                }
            }
            else
            {
                // With IgnoreInfix set, the trigger nodes are not read at all; only the localized
                // module-ID text is inserted.
                imgName += "_" + AppLocalizationService.GetLang("Module ID");
            }

            // Type 0 appends "_01". Type 1 appends the local time as 17 digits, from year down to
            // milliseconds. Any other type adds no suffix.
            if (NameTypeA == NAME_TYPE_INDEX) imgName += "_01";
            else if (NameTypeA == NAME_TYPE_TIME) imgName += "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
            return imgName;
        }

        /// <summary>
        /// Looks up the Tab two levels up the node tree and reads its nodes named "SaveTrigger" (a
        /// Boolean node) and "SaveCondition" (an Enumeration). A node that is not found leaves the
        /// matching property at its previous value.
        /// </summary>
        private void getSaveTriggerConditon()
        {
            Tab tab = GetParentNode((uint)2) as Tab;
            object obj = tab.FindBaseNodeByName("SaveTrigger");
            if (obj != null)
            {
                IsSaveTrigger = (obj as Boolean).CurValueA;
            }

            obj = tab.FindBaseNodeByName("SaveCondition");
            if (obj != null)
            {
                TriggerCondition = (obj as Enumeration).CurValueA;
            }
        }

        public System.Windows.Input.ICommand ValueChangedCommand

        {
            get { return this._ValueChangedCommand ?? (this._ValueChangedCommand = new Mvvm.Commands.DelegateCommand(this.ValueChangedCmdExecute)); }

        }

        Mvvm.Commands.DelegateCommand _ValueChangedCommand = null;
        /// <summary>
        /// Does nothing when disconnected or when Value equals OldValue. Otherwise it writes
        /// through SetParamUnit and records OldValue whatever the result, so a failed write is not
        /// retried for the same value. PreExecuteRun runs only when the result is non-negative.
        /// </summary>
        private void ValueChangedCmdExecute()
        {
            if (this.IsUnConnect())
            {
                return;
            }
            string value = Value;
            if (OldValue != value)
            {
                int nRet = SetParamUnit();
                OldValue = value;
                if (nRet >= 0)
                    PreExecuteRun();
            }
        }

    }

    /// <summary>
    /// Bindable entry for enumeration lists. Name and NameSpace carry XmlMark(true), and ToString
    /// returns DisplayName so plain list views show that text.
    /// </summary>
    public class EnumEntryStr : Dorderix.Xml.BaseNode, System.ComponentModel.INotifyPropertyChanged
    {
        public string Description;
        public string DisplayName;



        public object ReservedProperty { get; set; }

        public bool IsVisible = true;


        public ObservableCollection<object> EnumEntrys;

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

        [Dorderix.Xml.XmlMark(true)]
        public string Name;
        [Dorderix.Xml.XmlMark(true)]
        public string NameSpace;
        public string Value;

        public string NameA
        {
            get
            {
                return this.Name;
            }
            set
            {
                this.Name = value;
                this.OnPropertyChanged("NameA");
            }
        }
        public bool IsVisibleA
        {
            get
            {
                return this.IsVisible;
            }
            set
            {
                this.IsVisible = value;
                this.OnPropertyChanged("IsVisibleA");
            }
        }

        public string NameSpaceA
        {
            get
            {
                return this.NameSpace;
            }
            set
            {
                this.NameSpace = value;
                this.OnPropertyChanged("NameSpaceA");
            }
        }
        public string DescriptionA
        {
            get
            {
                return this.Description;
            }
            set
            {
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
        /// Passes DisplayName through the localization service on every read. No change is
        /// notified, because DisplayNameA's setter raises none.
        /// </summary>
        public string DisplayNameALang
        {
            get
            {
                return AppLocalizationService.GetLang(DisplayName);
            }
        }

        public string ValueA
        {
            get
            {
                return this.Value;
            }
            set
            {
                this.Value = value;
                this.OnPropertyChanged("ValueA");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name, and only when a handler is attached.
        /// </summary>
        protected virtual void OnPropertyChanged(string proName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(proName));
            }
        }
        public override string ToString()
        {
            return this.DisplayName;
        }
    }
}
