/*
 * Describes one column or row of a configurable data grid so that a property grid can edit it:
 * header names, width, value type, binding path, decimal places and colour conditions. Each
 * validated setter shows a warning box and keeps the old value when input is rejected; accepted
 * changes raise PropertyChanged. Changing ValueType resets the binding path and colour conditions,
 * which depend on it. Two lazily created commands open modal editors that write back into
 * BindingPath or re-announce ColorConditionList. The ICustomTypeDescriptor members forward to
 * TypeDescriptor for the runtime type, except the property list, which comes from PropertyFilter
 * and is cached.
 */
using GateWay.Util;
using System;
using System.ComponentModel;
using System.Windows.Input;
using VM.Utility;
using Mvvm.Commands;
using FrontendUI.WPF.Utility;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace FrontendUI.WPF.Controls
{
    /// <summary>
    /// ExpandableObjectConverter lets a property grid show an item as an expandable node with its
    /// own sub-properties.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class GridDataItem : INotifyPropertyChanged, IDisposable, INotifyPropertyChanging, ICustomTypeDescriptor
    {
        internal ExpandableCollection<GridDataItem> Parent;
        /// <summary>
        /// Set by the first Dispose(bool) call, so cleanup runs at most once, whether it comes from
        /// Dispose() or from the finalizer.
        /// </summary>
        private bool _mdispose;
        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose, suppressing finalization stops the finalizer from
            // entering Dispose(false) later.
            GC.SuppressFinalize(this);
        }
        [Browsable(false)]
        public bool IsRegister
        {
            get
            {
                // A non-null delegate always lists at least one handler, so this is true exactly
                // when someone is subscribed to ValueChanged.
                return (ValueChanged != null) && ValueChanged.GetInvocationList().Length > 0;
            }
        }

        [Browsable(false)]
        public bool IsRegister2 { get; set; }
        ~GridDataItem()
        {
            Dispose(false);
        }
        /// <summary>
        /// Both the explicit and the finalizer paths do the same work; the flag argument is not
        /// consulted.
        /// </summary>
        private void Dispose(bool dispose)
        {
            if (_mdispose)
            {
                return;
            }
            _mdispose = true;
            // Cleanup is handed to ReleaseHelper.RemoveEvents with this instance.
            ReleaseHelper.RemoveEvents(this);
        }


        /// <summary>
        /// NonSerialized on the backing field keeps subscribers out of binary serialization of the
        /// item.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [field: NonSerialized]
        public event PropertyChangingEventHandler PropertyChanging;

        [field: NonSerialized]
        public event EventHandler BindingDataContextChanged;

        [field: NonSerialized]
        public event EventHandler<ColumnArg> ValueChanged;

        public override string ToString()
        {
            // Shows the binding path, so an item with no path yet yields null.
            return _bindpath;
        }

        private static readonly char[] InvalidChar = { '^', '(', ')', '.', '/', '[', ']', '{', '}' };
        private double _columnWith = 100.0;
        /// <summary>
        /// Shared length cap for ColumnName and RowName: 28 characters pass, 29 are rejected.
        /// </summary>
        private const int MaxLen = 28;
        private string _cname;
        [DisplayName("列名")]
        public string ColumnName
        {
            get { return _cname; }
            set
            {

                // Only non-empty text is validated, so null or "" is always accepted and clears
                // the name. A rejected value such as "Price$" shows a message and returns, leaving
                // the old name and raising nothing.
                if (!string.IsNullOrEmpty(value))
                {
                    if (value.Length > MaxLen)
                    {
                        VM.Controls.DorderixMessageBox.Show("Lang_ParamErr", "Lang_ClmHeadLong", VM.Controls.MessageIcons.Warning, true);
                        return;
                    }
                    if (value.Contains("$"))
                    {
                        VM.Controls.DorderixMessageBox.Show("Lang_ParamErr", "Lang_IlgChar", VM.Controls.MessageIcons.Error, true);
                        return;
                    }
                }
                // Assigning the current name again raises no notification.
                if (_cname == value)
                {
                    return;
                }
                _cname = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ColumnName"));
                }
            }
        }

        public double ColumnWith
        {
            get { return _columnWith; }
            set
            {

                // The equality test comes first, so re-assigning the stored width shows no message
                // even though validation is skipped.
                if (_columnWith == value)
                {
                    return;
                }
                // Accepted range is (0, 1000]: 1000 is stored, while 0, -5 or 1000.5 show a
                // warning and leave the width unchanged.
                if (value > 1000 || value <= 0)
                {
                    VM.Controls.DorderixMessageBox.Show("Lang_ParamErr", "Lang_OutOfRang", VM.Controls.MessageIcons.Warning, true);
                    return;
                }
                _columnWith = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ColumnWith"));
                }
            }
        }

        private string _rname;
        [DisplayName("行名")]
        public string RowName
        {
            get
            {
                return _rname;
            }
            set
            {
                // Same rules as ColumnName: non-empty text must be at most 28 characters and
                // contain no "$".
                if (!string.IsNullOrEmpty(value))
                {
                    if (value.Length > MaxLen)
                    {
                        VM.Controls.DorderixMessageBox.Show("Lang_ParamErr", "Lang_ClmHeadLong", VM.Controls.MessageIcons.Warning, true);
                        return;
                    }
                    if (value.Contains("$"))
                    {
                        VM.Controls.DorderixMessageBox.Show("Lang_ParamErr", "Lang_IlgChar", VM.Controls.MessageIcons.Error, true);
                        return;
                    }
                }
                if (_rname == value)
                {
                    return;
                }
                _rname = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("RowName"));
                }
            }
        }

        /// <summary>
        /// Each read builds a new array holding the three choices offered for ValueType.
        /// </summary>
        public string[] ValueTypeSources { get { return new string[] { "string", "int", "float" }; } }

        /// <summary>
        /// Defaults to "string", the first entry of ValueTypeSources.
        /// </summary>
        private string _valueType = "string";
        public string ValueType
        {
            get
            {
                return _valueType;
            }
            set
            {
                if (_valueType != null && _valueType == value)
                {
                    return; //并未改变就不触发
                }
                // The binding path and colour conditions belong to the old type, so they are
                // cleared before _valueType changes; handlers of these notifications therefore
                // still read the old ValueType. ColorConditionList is first set to null and then
                // to a fresh collection, raising two notifications.
                BindingPath = null;
                ColorConditionList = null;
                ColorConditionList = new ObservableCollection<ColorConditionInfo>();
                _valueType = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ValueType"));
                }
            }
        }

        private string _bindpath;
        public string BindingPath
        {
            get
            {
                return _bindpath;
            }
            set
            {
                // No equality check: every assignment, including null or the same path, raises
                // PropertyChanged.
                _bindpath = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("BindingPath"));
                }
            }
        }

        /// <summary>
        /// X and Y raise no change notifications.
        /// </summary>
        private int _X;
        public int X
        {
            get { return _X; }
            set
            {
                _X = value;
            }
        }

        private int _Y;
        public int Y
        {
            get { return _Y; }
            set
            {
                _Y = value;
            }
        }

        //列值小数位数
        private int theNumberOfDecimalPlaces = -1;
        /// <summary>
        /// Valid range is -1 to 10, -1 being the default. The range check runs before the equality
        /// check, so an out-of-range value always shows the warning.
        /// </summary>
        public int TheNumberOfDecimalPlaces
        {
            get { return theNumberOfDecimalPlaces; }
            set
            {
                if (value > 10 || value < -1)
                {
                    VM.Controls.DorderixMessageBox.Show("Lang_ParamErr", "Lang_OutOfRang", VM.Controls.MessageIcons.Warning, true);
                    return;
                }
                if (theNumberOfDecimalPlaces == value) return;
                theNumberOfDecimalPlaces = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("TheNumberOfDecimalPlaces"));
                }
            }
        }

        /// <summary>
        /// Derived from TheNumberOfDecimalPlaces, so it is kept out of XML serialization and hidden
        /// from the grid.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public string FormatToStringKey
        {
            get
            {
                // Builds a .NET fixed-point format string; for 2 decimal places the result is
                // "F2".
                return "F" + TheNumberOfDecimalPlaces.ToString();
            }
        }

        private ObservableCollection<ColorConditionInfo> _colorConditionList = new ObservableCollection<ColorConditionInfo>();
        public ObservableCollection<ColorConditionInfo> ColorConditionList
        {
            get { return _colorConditionList; }
            set
            {
                // Replacing the collection raises PropertyChanged; adding or removing items in it
                // does not raise anything through this property.
                _colorConditionList = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ColorConditionList"));
                }
            }
        }

        private DelegateCommand _BindingPathCommand;
        public ICommand BindingPathCommand
        {
            get
            {
                // Created on first access; every later read returns the same command instance.
                if (_BindingPathCommand == null)
                    _BindingPathCommand = new DelegateCommand(BindingPathCmdExecute);

                return _BindingPathCommand;
            }
        }
        /// <summary>
        /// 获取绑定路径命令执行
        /// </summary>
        private void BindingPathCmdExecute()
        {
            var window = new WPF.Editors.BindingPathCollectionTreeView(ValueType, false, true, false, true, false);
            var result = window.ShowDialog();
            // A null dialog result is accepted like true. A selected path ending in "." is ignored
            // and the previous BindingPath kept.
            if (result == null || (bool)result)
            {
                var path = window.SelectedItem.BindingPathString;
                if (path.EndsWith("."))
                {
                    return;
                }
                BindingPath = path;
            }
        }
        private DelegateCommand _colorConditionListCommand;
        public ICommand ColorConditionListCommand
        {
            get
            {
                if (_colorConditionListCommand == null)
                    _colorConditionListCommand = new DelegateCommand(ColorConditionListCmdExecute);
                return _colorConditionListCommand;
            }
        }

        private void ColorConditionListCmdExecute()
        {
            // The dialog gets the current collection object and ValueType. Since
            // ColorConditionList is not reassigned here, the explicit notification is what makes
            // bindings re-read it after the dialog closes.
            var view = new WPF.Editors.ColorConditionEditorDialog(ColorConditionList, ValueType);
            var ret = view.ShowDialog();
            if ((ret == null || (bool)ret) && PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("ColorConditionList"));
            }
        }

        #region ICustomTypeDescriptor methods

        /// <summary>
        /// These descriptor members forward to TypeDescriptor using the runtime type, so a subclass
        /// reports its own attributes, converter and events.
        /// </summary>
        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(GetType());
        }

        string ICustomTypeDescriptor.GetClassName()
        {
            return TypeDescriptor.GetClassName(GetType());
        }

        string ICustomTypeDescriptor.GetComponentName()
        {
            return TypeDescriptor.GetComponentName(GetType());
        }

        TypeConverter ICustomTypeDescriptor.GetConverter()
        {
            return TypeDescriptor.GetConverter(GetType());
        }

        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(GetType());
        }

        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(GetType());
        }

        object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(GetType(), editorBaseType);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(GetType(), attributes);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return TypeDescriptor.GetEvents(GetType());
        }

        /// <summary>
        /// Static, so one property list is shared by every instance once built.
        /// </summary>
        private static PropertyDescriptorCollection _properties;


        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            return OnGetProperties();
        }


        protected virtual PropertyDescriptorCollection OnGetProperties()
        {
            // Filled on the first call through PropertyFilter.Properties with that caller's
            // runtime type, then reused.
            return _properties ?? (_properties = FrontendUI.WPF.Helper.PropertyFilter.Properties(GetType()));
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return OnGetProperties();
        }

        /// <summary>
        /// Returning this makes property descriptors read and write this instance.
        /// </summary>
        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }
        #endregion
        /// <summary>
        /// Payload type for ValueChanged; Value is set only through the constructor.
        /// </summary>
        public class ColumnArg : EventArgs
        {
            public ColumnArg(object value)
            {
                Value = value;
            }
            public Object Value { get; private set; }
        }
    }
}
