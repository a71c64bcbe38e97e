/*
 * A TabItem used as one tab of Tab, whose styled properties each set the matching WPF property.
 * When a XamlObject is attached, each also writes an attribute on the XAML element so the designer
 * document follows the change. TabItemName is checked with the same length and pattern rules as
 * EditTabItem, also becomes the Header, and notifies listeners. Dispose removes event handlers
 * through ReleaseHelper a single time, and the property grid receives a set built from the
 * "TabItemName" filter list.
 */
using GateWay.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.ComponentModel;
using System.Windows.Media;
using System.Xml.Serialization;
using System.Windows.Resources;
using Apps.UIHelper.Extern;
using ICSharpCode.WpfDesign.XamlDom;
using VM.Controls;
using System.Text.RegularExpressions;
using ICSharpCode.WpfDesign;
using VM.Utility;

namespace FrontendUI.WPF.Controls
{
    /// <summary>
    /// tab子项
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class TabColumnItem : TabItem, INotifyPropertyChanged, IDisposable, INotifyPropertyChanging, ICustomTypeDescriptor, IXamlObjectOwner
    {
        /// <summary>
        /// Guards the cleanup so ReleaseHelper.RemoveEvents runs at most once across Dispose and
        /// the finalizer.
        /// </summary>
        private bool _mdispose = false;
        /// <summary>
        /// tab控件名称
        /// </summary>
        private string _tabItemname = Guid.NewGuid().ToString("N");

        public XamlObject XamlObject
        {
            get;
            set;
        }

        public void Dispose()
        {
            Dispose(true);
            // After explicit disposal the finalizer is suppressed, since the cleanup has already
            // run.
            GC.SuppressFinalize(this);
        }

        ~TabColumnItem()
        {
            Dispose(false);
        }

        private void Dispose(bool dispose)
        {
            // The dispose argument is not consulted, so explicit disposal and finalization do the
            // same cleanup.
            if (_mdispose)
            {
                return;
            }

            _mdispose = true;
            ReleaseHelper.RemoveEvents(this);
        }

        [field: NonSerialized()]
        public event PropertyChangedEventHandler PropertyChanged;

        [field: NonSerialized()]
        public event PropertyChangingEventHandler PropertyChanging;

        [field: NonSerialized()]
        public event EventHandler<ColumnArg> ValueChanged;
        public override string ToString()
        {
            // Returns an empty string, so any display that relies on ToString shows no text for a
            // tab.
            return "";
        }
        /// <summary>
        /// 参数名称
        /// </summary>
        [Browsable(false)]
        public string Name
        {
            get
            {
                // Reads Header, which the TabItemName setter fills. With a null Header this call
                // throws.
                return this.Header.ToString();
            }
        }

        [Browsable(false)]
        public string TabItemName
        {
            get { return _tabItemname; }
            set
            {
                if (_tabItemname == value)
                {
                    return;
                }

                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                // The same rules as EditTabItem apply: at most 28 UTF-16 units, and only CJK
                // characters, letters, digits or underscore.
                if (value.Length > MaxLen)
                {
                    DorderixMessageBox.Show("Lang_ParamErr", "Lang_OutOfRang", MessageIcons.Error, true);
                    return;
                }

                if (!Regex.IsMatch(value, NamePattern))
                {
                    DorderixMessageBox.Show("Lang_ParamErr", "Lang_IlgChar", MessageIcons.Warning, true);
                    return;
                }

                _tabItemname = value;
                // Header mirrors the name so the tab strip shows it. The empty event name signals
                // that every property changed.
                this.Header = value;
                if (null != PropertyChanged)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(""));
                }
                if (XamlObject != null)
                {
                    // Written under the attribute name "TabItemName" so the name survives
                    // reloading the document.
                    this.XamlObject.XmlElement.SetAttribute("TabItemName", string.Empty, _tabItemname);
                }
            }
        }

        private Brush _tabItemForeground;
        public Brush TabItemForeground
        {
            get { return _tabItemForeground; }
            set
            {
                // Brush has no equality operator of its own, so this compares references. A new
                // brush with the same color still counts as a change.
                if (_tabItemForeground == value)
                {
                    return;
                }
                _tabItemForeground = value;
                this.Foreground = _tabItemForeground;
                if (XamlObject != null)
                {
                    if (_tabItemForeground == null)
                    {
                        // This property uses its own attribute name "TabItemForeground", while
                        // background and border use the WPF names "Background" and "BorderBrush".
                        // Null removes the attribute.
                        this.XamlObject.XmlElement.RemoveAttribute("TabItemForeground", string.Empty);
                    }
                    else
                    {
                        // For a SolidColorBrush, ToString yields the ARGB form, for example
                        // "#FFFF0000".
                        this.XamlObject.XmlElement.SetAttribute("TabItemForeground", string.Empty, _tabItemForeground.ToString());
                    }
                }
            }
        }
        private Brush _tabItemBackground;
        public Brush TabItemBackground
        {
            get { return _tabItemBackground; }
            set
            {
                if (_tabItemBackground == value)
                {
                    return;
                }
                _tabItemBackground = value;
                this.Background = _tabItemBackground;
                if (XamlObject != null)
                {
                    if (_tabItemBackground == null)
                    {
                        // Stored under the WPF property name "Background", so a null brush removes
                        // that attribute.
                        this.XamlObject.XmlElement.RemoveAttribute("Background", string.Empty);
                    }
                    else
                    {
                        this.XamlObject.XmlElement.SetAttribute("Background", string.Empty, _tabItemBackground.ToString());
                    }
                }
            }
        }

        private Brush _tabItemBorderBrush;
        public Brush TabItemBorderBrush
        {
            get { return _tabItemBorderBrush; }
            set
            {
                if (_tabItemBorderBrush == value)
                {
                    return;
                }
                _tabItemBorderBrush = value;
                this.BorderBrush = _tabItemBorderBrush;
                if (XamlObject != null)
                {
                    if (_tabItemBorderBrush == null)
                    {
                        // Stored under the WPF property name "BorderBrush", with null removing it
                        // as for the other brushes.
                        this.XamlObject.XmlElement.RemoveAttribute("BorderBrush", string.Empty);
                    }
                    else
                    {
                        this.XamlObject.XmlElement.SetAttribute("BorderBrush", string.Empty, _tabItemBorderBrush.ToString());
                    }
                }
            }
        }

        private double _tabItemFontSize;
        public double TabItemFontSize
        {
            get { return _tabItemFontSize; }
            set
            {
                // Exact double comparison. Tab's Font setter passes the System.Drawing font size
                // here for every tab.
                if (_tabItemFontSize == value)
                {
                    return;
                }
                _tabItemFontSize = value;
                this.FontSize = _tabItemFontSize;
                if (XamlObject != null)
                {
                    // A double always exists, so this attribute is set and never removed.
                    this.XamlObject.XmlElement.SetAttribute("FontSize", string.Empty, _tabItemFontSize.ToString());
                }
            }
        }
        private FontWeight _tabItemFontWeight;
        public FontWeight TabItemFontWeight
        {
            get
            {
                return _tabItemFontWeight;
            }
            set
            {
                if (_tabItemFontWeight == value)
                {
                    return;
                }
                _tabItemFontWeight = value;
                this.FontWeight = _tabItemFontWeight;
                if (XamlObject != null)
                {
                    // FontWeight's text form, for example "Bold" or "Normal", is written to the
                    // XAML element.
                    this.XamlObject.XmlElement.SetAttribute("FontWeight", string.Empty, _tabItemFontWeight.ToString());
                }
            }
        }
        private FontStyle _tabItemFontStyle;
        public FontStyle TabItemFontStyle
        {
            get { return _tabItemFontStyle; }
            set
            {
                if (_tabItemFontStyle == value)
                {
                    return;
                }
                _tabItemFontStyle = value;
                this.FontStyle = _tabItemFontStyle;
                if (XamlObject != null)
                {
                    // FontStyle's text form, for example "Italic" or "Normal", is written to the
                    // XAML element.
                    this.XamlObject.XmlElement.SetAttribute("FontStyle", string.Empty, _tabItemFontStyle.ToString());
                }
            }
        }
        private FontFamily _tabItemFontFamily;
        public FontFamily TabItemFontFamily
        {
            get { return _tabItemFontFamily; }
            set
            {
                if (_tabItemFontFamily == value)
                {
                    return;
                }
                _tabItemFontFamily = value;
                // Tab's Font setter always passes a new FontFamily, so the reference check lets
                // each call through.
                this.FontFamily = _tabItemFontFamily;
                if (XamlObject != null)
                {
                    this.XamlObject.XmlElement.SetAttribute("FontFamily", string.Empty, _tabItemFontFamily.ToString());
                }
            }
        }

        #region ICustomTypeDescriptor成员

        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this.GetType());
        }

        string ICustomTypeDescriptor.GetClassName()
        {
            return TypeDescriptor.GetClassName(this.GetType());
        }

        string ICustomTypeDescriptor.GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this.GetType());
        }

        TypeConverter ICustomTypeDescriptor.GetConverter()
        {
            return TypeDescriptor.GetConverter(this.GetType());
        }

        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this.GetType());
        }

        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this.GetType());
        }

        object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this.GetType(), editorBaseType);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this.GetType(), attributes);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return TypeDescriptor.GetEvents(this.GetType());
        }
        /// <summary>
        /// Only TabItemName is handed to PropertyFilter.FilterProperties for the property grid set.
        /// </summary>
        private static readonly string[] _propertyFilters = new[] { "TabItemName" };
        /// <summary>
        /// Static, so the filtered set is built on the first request by any instance and shared by
        /// every TabColumnItem after that.
        /// </summary>
        private static PropertyDescriptorCollection _properties;
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            return OnGetProperties();
        }

        protected virtual PropertyDescriptorCollection OnGetProperties()
        {
            return _properties ?? (_properties = FrontendUI.WPF.Helper.PropertyFilter.FilterProperties(this.GetType(), _propertyFilters));
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return OnGetProperties();
        }

        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }
        #endregion

        /// <summary>
        /// Carries an arbitrary value for ValueChanged. Value can only be set through the
        /// constructor.
        /// </summary>
        public class ColumnArg : EventArgs
        {
            public ColumnArg(object value)
            {
                this.Value = value;
            }
            public object Value
            {
                get;
                private set;
            }
        }

        private static readonly char[] InvalidChar = new char[] { '^', '(', ')', '.', '/', '[', ']', '{', '}' };
        /// <summary>
        /// 最多28个字符（包含汉字）
        /// </summary>
        private const int MaxLen = 28;

        /// <summary>
        /// 只能由汉字、字母、数字、下划线组成
        /// </summary>
        private const string NamePattern = @"^[\u4e00-\u9fa5_a-zA-Z0-9]+$";
    }
}
