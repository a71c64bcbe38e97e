/*
 * Describes one column of a data table control as an editable, observable settings object: header
 * name, width, value type, binding path, decimal places and color conditions. Setters validate
 * input, show a localized warning or error and drop bad values instead of throwing. When
 * BindingDataContext is assigned, the column subscribes weakly to the data source and re-raises
 * each change as ValueChanged with the source's current value. Property-grid queries go to
 * TypeDescriptor, except that the property list comes from PropertyFilter and is cached. Parent,
 * when set, lets ColumnName reject names already used in that collection.
 */
using GateWay.Util;
using Apps.Localization;
using FrontendUI.WPF.Editors;
using FrontendUI.WPF.Helper;
using FrontendUI.WPF.Utility;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using VM.Controls;
using VM.Core;
using VM.Utility;
using Mvvm.Commands;
using VMControls.Interface;

namespace FrontendUI.WPF.Controls
{
    /// <summary>
    /// ExpandableObjectConverter lets a property grid show the column's settings as a nested
    /// expandable entry.
    /// </summary>
    [TypeConverter(typeof (ExpandableObjectConverter))]
    public class DataColumnItem : Frontend.Base.Interface.IBinding, INotifyPropertyChanged, IDisposable, INotifyPropertyChanging, ICustomTypeDescriptor
    {
        #region 构造函数
        /// <summary>
        /// 不可用字符
        /// </summary>
        private static readonly char[] InvalidChar = {'^', '(', ')', '.', '/', '[', ']', '{', '}'};

        /// <summary>
        /// 初始化 <see cref="DataColumnItem"/> 类的新实例。
        /// </summary>
        public DataColumnItem()
        {
        }

        #endregion

        #region 属性
        /// <summary>
        /// Owning collection, set from inside the assembly; when null, ColumnName skips its
        /// duplicate check.
        /// </summary>
        internal ExpandableCollection<DataColumnItem> Parent;
        #endregion

        #region 事件

        /// <summary>
        /// 属性发生改变
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 属性发生变化前
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangingEventHandler PropertyChanging;
        /// <summary>
        /// 数据上下文发生改变
        /// </summary>
        [field: NonSerialized]
        public event EventHandler BindingDataContextChanged;
        /// <summary>
        /// 值发生改变时发出
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<ColumnArg> ValueChanged;


        #endregion

        /// <summary>
        /// 数据列
        /// </summary>
        public class ColumnArg : EventArgs
        {
            /// <summary>
            /// 初始化 <see cref="ColumnArg"/> 类的新实例。
            /// </summary>
            /// <param name="value">数据源的当前值</param>
            public ColumnArg(object value)
            {
                Value = value;
            }

            /// <summary>
            /// 数据源的当前值
            /// </summary>
            public object Value { get; private set; }
        }
        #region Override 函数
        /// <summary>
        /// 返回表示当前对象的字符串。
        /// </summary>
        /// <returns>
        /// 表示当前对象的字符串。
        /// </returns>
        public override string ToString()
        {
            // Returns the binding path, so a column with no path yet gives null.
            return _bindpath;
        }

        #endregion

        #region IDispose方法
        private bool _mdispose;
        private const int MaxLen = 28;
        private const string NamePattern = @"^[\u4e00-\u9fa5_a-zA-Z0-9]+$";
        public void Dispose()
        {
            // Dispose(true) runs the cleanup and SuppressFinalize stops the finalizer from
            // repeating it.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

		/// <summary>
		/// True while at least one ValueChanged handler is attached.
		/// </summary>
		[Browsable(false)]
		public bool IsRegister => ValueChanged != null && ValueChanged.GetInvocationList().Length > 0;

		/// <summary>
		/// Runs the same cleanup if the object is collected without Dispose being called.
		/// </summary>
		~DataColumnItem()
        {
            Dispose(false);
        }

        /// <summary>
        /// The _mdispose flag turns a second call into a no-op.
        /// </summary>
        private void Dispose(bool dispose)
        {
            if (_mdispose)
            {
                return;
            }
            // Set before cleanup so a re-entrant call returns at once.
            _mdispose = true;

            ReleaseHelper.RemoveEvents(this);
            if (_source != null)
            {
                // Detaches from the data source's weak ValueChanged subscription added in
                // BindingDataContext.
                WeakEventManager<Frontend.Base.Interface.IDataSource,EventArgs>.RemoveHandler(_source, "ValueChanged", OnValueChanged);
            }
        }
        #endregion
        /// <summary>
        /// 列名
        /// </summary>
        [Browsable(false)]
        public string Name
        {
            // Read-only alias for ColumnName, hidden from the property grid.
            get { return ColumnName; }
        }

        /// <summary>
        /// 列名
        /// </summary>
        [DisplayName("列名")]
        public string ColumnName
        {
            get { return _cname; }
            set
            {
                // Null or empty names are ignored without a message, as are the localized 行号
                // label, the current name and a name already used by another column in Parent.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                // A name longer than 28 characters shows a warning and keeps the old name.
                if (value.Length > MaxLen)
                {
                    DorderixMessageBox.Show("Lang_ParamErr", "Lang_ClmHeadLong", MessageIcons.Warning, true);
                    return;
                }
                if (value == AppLocalizationService.GetLang("行号"))
                {
                    return;
                }
                // Only CJK ideographs, underscore, ASCII letters and digits are allowed, so spaces
                // and punctuation bring up an error message.
                if (!Regex.IsMatch(value,NamePattern))
                {
                    DorderixMessageBox.Show("Lang_ParamErr", "Lang_IlgChar", MessageIcons.Error, true);
                    return;
                }
                if (_cname == value)
                {
                    return;
                }
                if (Parent != null)
                {
                    if (Parent.Any(p => p.ColumnName == value))
                    {
                        return;
                    }
                }
                // PropertyChanging and PropertyChanged are raised with an empty name, which WPF
                // bindings read as every property having changed.
                if (PropertyChanging != null)
                {
                    PropertyChanging(this, new PropertyChangingEventArgs(string.Empty));
                }
                _cname = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(string.Empty));
                }
            }
        }
        /// <summary>
        /// 列头宽度
        /// </summary>
        public double ColumnWith
        {
            get { return _columnWith; }
            set
            {
                // Equal values return before the range check; otherwise the width must be above 0
                // and at most 1000, so 0 or 1000.5 are rejected with a warning and 1000 is kept.
                if (_columnWith == value)
                {
                    return;
                }
                if (value > 1000 || value <= 0)
                {
                    DorderixMessageBox.Show("Lang_ParamErr", "Lang_OutOfRang", MessageIcons.Warning, true);
                    return;
                }
                // Raises change with an empty property name, refreshing every binding of this
                // column.
                _columnWith = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(string.Empty));
                }
            }
        }

        /// <summary>
        /// 值发生改变时调用
        /// </summary>
        /// <param name="sender">触发者对象</param>
        /// <param name="e">其他参数</param>
        protected void OnValueChanged(object sender, EventArgs e)
        {
            if (ValueChanged != null)
            {
                // Reports the source's current value, or null when no source is bound.
                ValueChanged(this, new ColumnArg(BindingDataContext == null || BindingDataContext.Value == null
                    ? null
                    : BindingDataContext.Value));
            }
        }


        /// <summary>
        /// Excluded from binary serialization, as the public property is from XML.
        /// </summary>
        [field: NonSerialized]
        private Frontend.Base.Interface.IDataSource _source;

        /// <summary>
        /// 绑定数据源
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public Frontend.Base.Interface.IDataSource BindingDataContext
        {
            get { return _source; }
            internal set
            {
                // Assigning the same source again does nothing, so there is no duplicate
                // subscription or event.
                if (_source == value)
                {
                    return;
                }
                // The old handler is removed first so a column moved to another source stops
                // hearing the previous one.
                if (_source != null)
                {
                    WeakEventManager<Frontend.Base.Interface.IDataSource, EventArgs>
                .RemoveHandler(_source, "ValueChanged", OnValueChanged);
                }
                _source = value;
                // Raised before subscribing so listeners get the new source's value at once, or
                // null when the source is cleared.
                OnValueChanged(this, new EventArgs());
                if (_source == null)
                {
                    return;
                }
                
                // A weak subscription means the data source does not keep this column alive;
                // BindingDataContextChanged fires only for a non-null source.
                WeakEventManager<Frontend.Base.Interface.IDataSource, EventArgs>.AddHandler(_source, "ValueChanged", OnValueChanged);
                if (BindingDataContextChanged != null)
                {
                    BindingDataContextChanged(this, new EventArgs());
                }               
            }
        }

        /// <summary>
        /// 值类型枚举源
        /// </summary>
        public string[] ValueTypeSources
        {
            get {
                // The three types ColorConditionInfo has patterns for; a new array is returned on
                // each read.
                return new[] { "string", "int", "float" };
                
            }
        }

        /// <summary>
        /// The default name is a fresh GUID without dashes, assigned directly so it skips the
        /// setter's 28-character limit and pattern check.
        /// </summary>
        private string _cname = Guid.NewGuid().ToString("N");
        private double _columnWith = 100d;
	    private string _valueType = "string";
        /// <summary>
        /// 值类型
        /// </summary>
        public string ValueType
        {
            get { return _valueType; }
            set
            {
                // When _valueType is null the check is skipped, so any assignment, even null, runs
                // the reset below.
                if (_valueType!=null && _valueType == value)
                {
                    return;
                }
                // Changing the type clears the binding path and replaces the color conditions with
                // a new empty list, since the path picker and the condition editor are both opened
                // with ValueType; ColorConditionList is announced twice, first as null.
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
        /// <summary>
        /// 绑定路径
        /// </summary>
        public string BindingPath
        {
            get { return _bindpath; }
            set
            {
                // No validation or equality check: every assignment, including null, raises
                // PropertyChanged.
                _bindpath = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("BindingPath"));
                }
            }
        }

        /// <summary>
        /// -1 is the default and the lowest value accepted; the range is -1 to 10 inclusive,
        /// checked before the equality test.
        /// </summary>
        private int theNumberOfDecimalPlaces = -1;
        /// <summary>
        /// 小数点位数
        /// </summary>
        public int TheNumberOfDecimalPlaces
        {
            get { return theNumberOfDecimalPlaces; }
            set
            {
                if (value > 10 || value < -1)
                {
                    DorderixMessageBox.Show("Lang_ParamErr", "Lang_OutOfRang", MessageIcons.Warning, true);
                    return;
                }
                if (theNumberOfDecimalPlaces == value)
                {
                    return;
                }

                theNumberOfDecimalPlaces = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("TheNumberOfDecimalPlaces"));
                }
            }
        }

        /// <summary>
        /// 根据小数位输出
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public string FormatToStringKey
        {
            // Builds a numeric format string from the decimal places, e.g. 2 gives F2 and the
            // default -1 gives F-1.
            get { return "F" + TheNumberOfDecimalPlaces; }
        }

        private ObservableCollection<ColorConditionInfo> _colorConditionList = new ObservableCollection<ColorConditionInfo>();
        /// <summary>
        /// 颜色条件列表
        /// </summary>
        public ObservableCollection<ColorConditionInfo> ColorConditionList
        {
            get { return _colorConditionList; }
            set
            {
                // Bindings pick up the new instance through PropertyChanged.
                _colorConditionList = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ColorConditionList"));
                }
            }
        }

        private DelegateCommand _BindingPathCommand;
        /// <summary>
        /// 绑定路径列命令
        /// </summary>
        public ICommand BindingPathCommand
        {
            get
            {
                // Created on first access and reused afterwards.
                return _BindingPathCommand
                    ?? (_BindingPathCommand = new DelegateCommand(BindingPathCmdExecute));
            }
        }

        //绑定路径列命令-命令事件
        private void BindingPathCmdExecute()
        {
            // The picker is filtered by this column's ValueType; a null dialog result counts as
            // confirmation and a path ending in a dot is ignored.
            var dialog = new BindingPathCollectionTreeView(ValueType, false, true, false, true, false);
            var dlgResult = dialog.ShowDialog();
            if (dlgResult ?? true)
            {
                string bindingPath = dialog.SelectedItem.BindingPathString;
                if (bindingPath.EndsWith(@"."))
                {
                    return;
                }
                // Stored through BindingPath, which raises PropertyChanged.
                BindingPath = bindingPath;
            }
        }

        private DelegateCommand _colorConditionListCommand;
        /// <summary>
        /// 颜色条件列表命令
        /// </summary>
        public ICommand ColorConditionListCommand
        {
            get
            {
                return _colorConditionListCommand
                    ?? (_colorConditionListCommand = new DelegateCommand(ColorConditionListCmdExecute));
            }
        }

        //颜色条件列表命令-命令事件
        private void ColorConditionListCmdExecute()
        {
            // The dialog receives this column's ColorConditionList instance and ValueType; on a
            // true or null result a change is raised under the name ColorConditionListData.
            var dialog = new ColorConditionEditorDialog(ColorConditionList,ValueType);
            Nullable<bool> dlgResult = dialog.ShowDialog();
            if ((dlgResult ?? true) && (PropertyChanged != null))
            {
                PropertyChanged(this, new PropertyChangedEventArgs("ColorConditionListData"));
            }
        }

        #region ICustomTypeDescriptor 成员

        /// <summary>
        /// 返回此组件的类的特性集合。
        /// </summary>
        /// <returns>
        /// 包含此对象类型的所有特性的 <see cref="T:System.ComponentModel.AttributeCollection"/>，如果该对象类型未定义任何特性，则为空集合。
        /// </returns>
        public AttributeCollection GetAttributes()
        {
            // Attributes, class name, component name, converter, default event and property,
            // editor and events are all answered by TypeDescriptor for this object's runtime type.
            return TypeDescriptor.GetAttributes(GetType());
        }

        /// <summary>
        /// 返回组件的类名。
        /// </summary>
        /// <returns>
        /// 组件的类名或者空（如果此类型描述符不支持类型描述符时）。
        /// </returns>
        string ICustomTypeDescriptor.GetClassName()
        {
            return TypeDescriptor.GetClassName(GetType());
        }

        /// <summary>
        /// 返回组件的名称。
        /// </summary>
        /// <returns>
        /// 组件的名称或者空（如果组件无名称或此类型描述符不支持类型描述符时）。
        /// </returns>
        string ICustomTypeDescriptor.GetComponentName()
        {
            return TypeDescriptor.GetComponentName(GetType());
        }

        /// <summary>
        /// 返回此组件类的转换器。
        /// </summary>
        /// <returns>
        /// 组件的转换器或者空（如果组件没有转换器时）。
        /// </returns>
        TypeConverter ICustomTypeDescriptor.GetConverter()
        {
            return TypeDescriptor.GetConverter(GetType());
        }

        /// <summary>
        /// 返回组件的默认事件。
        /// </summary>
        /// <returns>
        /// 组件的默认事件或者空（如果组件不存在默认事件时）。
        /// </returns>
        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(GetType());
        }

        /// <summary>
        /// 返回组件的默认属性。
        /// </summary>
        /// <returns>
        /// 组件的默认属性或者空（如果组件不存在默认属性时）。
        /// </returns>
        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(GetType());
        }

        /// <summary>
        /// 返回组件指定类型的编辑器。
        /// </summary>
        /// <returns>
        /// 指定类型的组件编辑器或者空（如果组件不存在编辑器时）。
        /// </returns>
        /// <param name="editorBaseType">表示想要的编辑器类型的 <see cref="T:System.Type"/>。</param><filterpriority>2</filterpriority>
        object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(GetType(), editorBaseType);
        }

        /// <summary>
        /// 返回组件的事件。
        /// </summary>
        /// <returns>
        /// 一个 <see cref="T:System.ComponentModel.EventDescriptorCollection"/>，包含组件的事件。
        /// </returns>
        /// <param name="attributes">
        /// 使用 <see cref="T:System.Attribute"/> 数组定义组件的事件过滤器。
        /// </param><filterpriority>1</filterpriority>
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(GetType(), attributes);
        }

        /// <summary>
        /// 返回组件的事件。
        /// </summary>
        /// <returns>
        /// 一个 <see cref="T:System.ComponentModel.EventDescriptorCollection"/>，包含组件的事件。
        /// </returns>
        /// <filterpriority>1</filterpriority>
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return TypeDescriptor.GetEvents(GetType());
        }

        /// <summary>
        /// 返回组件的属性。
        /// </summary>
        /// <returns>
        /// 一个 <see cref="T:System.ComponentModel.PropertyDescriptorCollection"/> 对象，其中包含使用指定特性作为过滤器的组件属性。
        /// </returns>
        /// <param name="attributes">
        /// 使用 <see cref="T:System.Attribute"/> 数组定义属性的过滤器。
        /// </param><filterpriority>1</filterpriority>
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            // The attribute filter is ignored; both GetProperties overloads return the same cached
            // collection.
            return OnGetProperties();
        }

        /// <summary>
        /// 当重写时，返回此类型的属性说明符的集合。
        /// </summary>
        /// <returns>
        /// 一个 <see cref="T:System.ComponentModel.PropertyDescriptorCollection"/>，其中包含此类型的属性说明。
        /// </returns>
        protected virtual PropertyDescriptorCollection OnGetProperties()
        {
            // Built once by PropertyFilter and kept in a static field shared by all instances.
            return _properties ?? (_properties = PropertyFilter.Properties(GetType()));
        }

        private static PropertyDescriptorCollection _properties;

        /// <summary>
        /// 返回组件的属性。
        /// </summary>
        /// <returns>
        /// 一个 <see cref="T:System.ComponentModel.PropertyDescriptorCollection"/> 对象，其中包含组件的属性。
        /// </returns>
        /// <filterpriority>1</filterpriority>
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return OnGetProperties();
        }

        /// <summary>
        /// 返回指定属性的属性所有者。
        /// </summary>
        /// <returns>
        /// 一个表示组件拥有者的 <see cref="T:System.Object"/>。
        /// </returns>
        /// <param name="pd">
        /// 请求其拥有者的 <see cref="T:System.ComponentModel.PropertyDescriptor"/>。
        /// </param><filterpriority>1</filterpriority>
        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        {
            // Every property descriptor is owned by this object.
            return this;
        }
        #endregion
    }
}
