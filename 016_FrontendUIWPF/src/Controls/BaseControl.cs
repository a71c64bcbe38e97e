/*
 * Provides the common base for the designer-hosted WPF controls. It keeps its size inside a clamp
 * taken from the largest screen, and it copies size and other values into its XamlObject's XML
 * element only while in design mode. It also gives property grids a filtered property list through
 * ICustomTypeDescriptor. The design-mode flag is set only in the Loaded handler, so XAML writes
 * and property-grid reloads do nothing before the control has loaded. The constructor subscribes
 * to the process manager's work-status callback and Dispose removes that subscription; each
 * callback is passed to the dispatcher and raised as WorkStatusChanged. A bound IDataSource is
 * watched through a weak event, and its value changes reach OnValueChanged only while the control
 * is loaded.
 */
using ICSharpCode.WpfDesign.XamlDom;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Linq;
using System.Text;
using Frontend.Base.Interface;
using System.ComponentModel;
using FrontendUI.WPF.Editors;
using FrontendUI.WPF.Helper;
using VM.PlatformSDKCS;
using Apps.Log;
using Frontend.Base;
using System.Windows.Interop;
using Apps.UIHelper.Extern;
using Apps.Data;
using VM.Core;
using VMControls.Interface;
using System.Xml.Serialization;
using VM.User;

namespace FrontendUI.WPF.Controls
{
    /// <summary>
    /// Subclasses customise behaviour through the virtual hooks PreInit, OnLoaded, OnUnLoaded,
    /// WndProc and OnGetProperties. PreInit runs first in the constructor, so a subclass can set
    /// _propertyFilters there before the filtered property list is built.
    /// </summary>
    public class BaseControl : ContentControl, ICustomTypeDescriptor, IXamlObjectOwner, INotifyPropertyChanged, IBinding, IFitSize, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;
       
        /// <summary>
        /// Raised by OnValueChanged, which Source_OnValueChanged calls on the dispatcher thread
        /// when the bound data source reports a change while this control is loaded.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<EventArgs> ValueChanged;

        [field: NonSerialized]
        public event EventHandler BindingDataContextChanged;

        [field: NonSerialized]
        public event EventHandler BindingPathChanged;
        /// <summary>
        /// Raised on the dispatcher thread for each work-status callback the process manager
        /// delivers. Handlers receive status for every process and can compare the process ID in
        /// the arguments.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<ProcessStatusArgs> WorkStatusChanged;//VM.PlatformSDKCS.WorkStatusCallBack

        #region Members

       
        /// <summary>
        /// Filled on first access of RootControl through the ??= pattern. If no root is found it
        /// stays null, so the visual-tree search runs again on the next access.
        /// </summary>
        private RootControl _rootControl;
        /// <summary>
        /// Null until the first Loaded event; IsDesignMode treats null as false, so design-only
        /// code is skipped before the control loads.
        /// </summary>
        private bool? _isDesignMode;
        /// <summary>
        /// Captured on the first load that finds an HwndSource and kept afterwards. A non-zero
        /// _hwnd is what OnLoaded and OnUnLoaded use to tell whether a source was found.
        /// </summary>
        private HwndSource _hwndSource;
        private IntPtr _hwnd = IntPtr.Zero;
        /// <summary>
        /// Built lazily by the Font getter from FontFamily, FontSize and the bold/italic state at
        /// that moment. Later changes to those WPF properties do not rebuild it.
        /// </summary>
        private System.Drawing.Font _font;
        protected const string ReadOnly = "readonly";
        /// <summary>
        /// Built in the constructor from the filters PreInit sets; OnGetProperties rebuilds it only
        /// if it is null.
        /// </summary>
        private PropertyDescriptorCollection _properties;
        protected string[] _propertyFilters;
        private IDataSource _source;
        /// <summary>
        /// Holds the last known size with width and height truncated to whole numbers. It stays
        /// Size.Empty until the Size getter, the Size setter or a render size change fills it.
        /// </summary>
        public Size _size = Size.Empty;
        protected string _bingdingPath;
        private string _bindGlobalVariable;
        private bool _IsNeedLoadOrUnLoad = true;
        public bool IsNeedLoadOrUnLoad
        {
            get
            {
                return _IsNeedLoadOrUnLoad;
            }

            set
            {
                _IsNeedLoadOrUnLoad = value;
            }
        }
        #endregion

        #region Properties
        [XmlIgnore]
        public virtual string ValueType { get; set; }

        public RootControl RootControl
        {
            get
            {
                return _rootControl ?? (_rootControl = VisualHelper.FindVisualTreeFrontendRoot(this));
            }
        }


        public bool FitSize
        {
            get { return (bool)GetValue(FitSizeProperty); }
            set { SetValue(FitSizeProperty, value); }
        }

        public bool IsDesignMode
        {
            get { return _isDesignMode.HasValue && _isDesignMode.Value; }
        }

        public XamlObject XamlObject { get; set; }

        public string UserCostomer
        {
            get { return (string)GetValue(UserCostomerProperty); }
            set { SetValue(UserCostomerProperty, value); }
        }

        public uint CornerRadius
        {
            get { return (uint)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>
        /// When no size is cached and both Width and Height are set, the getter takes them and
        /// truncates them to integers. For example, 120.7 by 80.2 gives 120x80, while a NaN Height
        /// leaves the result Size.Empty.
        /// </summary>
        public virtual Size Size
        {
            get
            {
                if (_size == Size.Empty && !double.IsNaN(Width) && !double.IsNaN(Height))
                {
                    _size = new Size((int)Width, (int)Height);
                }

                return _size;
            }
            set
            {
                // The requested size is first clamped by GenrateRenderSize to between 1 and the
                // maximum side length in each dimension.
                Size updateSize = GenrateRenderSize(value);

                Size oldSize = _size;
                // With no previous size, both clamped dimensions are applied directly.
                if (oldSize == Size.Empty)
                {
                    Width = updateSize.Width;
                    Height = updateSize.Height;
                }
                else
                {
                    // cx and cy are the relative changes from the previous size. For example, old
                    // 200x100 and new 300x100 gives cx 0.5 and cy 0, so only Width is assigned.
                    // When both are zero neither dimension is assigned.
                    double cx = Math.Abs(updateSize.Width - oldSize.Width) / oldSize.Width;
                    double cy = Math.Abs(updateSize.Height - oldSize.Height) / oldSize.Height;

                    if (cx == 0.0 && cy > 0.0)
                    {
                        Height = updateSize.Height;
                    }
                    else if (cx > 0.0 && cy == 0.0)
                    {
                        Width = updateSize.Width;
                    }
                    else if (cx > 0.0 && cy > 0.0)
                    {
                        // When both dimensions change, the one with the larger relative change is
                        // assigned first. Both end up set either way; only the order of the two
                        // property updates differs.
                        if (cx > cy)
                        {
                            Width = updateSize.Width;
                            Height = updateSize.Height;
                        }
                        else
                        {
                            Height = updateSize.Height;
                            Width = updateSize.Width;
                        }
                    }
                }

                // _size is read back from Width and Height rather than taken from updateSize, and
                // truncated to whole numbers, so it matches what the properties actually hold.
                _size = new Size((int)Width, (int)Height);

                // These writes take effect only in design mode with a XamlObject present;
                // otherwise SetValueToXaml returns at once.
                SetValueToXaml("Width", Width);
                SetValueToXaml("Height", Height);
            }
        }

        /// <summary>
        /// Zero until the control has been loaded inside an HwndSource.
        /// </summary>
        public IntPtr Hwnd
        {
            get { return _hwnd; }
        }

        [Editor(typeof(FontStyleEditor), typeof(System.Drawing.Font))]
        public System.Drawing.Font Font
        {
            get { return _font ?? (_font = new System.Drawing.Font(FontFamily.ToString(), (float)FontSize, GetFontStyle(), System.Drawing.GraphicsUnit.Pixel)); }
            set
            {
                // The previous font is disposed when a different font is assigned. A Font handed
                // out earlier by the getter must not be used after a new one is set.
                if (_font != null && !ReferenceEquals(_font, value))
                {
                    _font.Dispose();
                }

                _font = value;

                FontSize = _font.Size;
                FontWeight = _font.Bold ? FontWeights.Bold : FontWeights.Normal;
                FontStyle = _font.Italic ? FontStyles.Italic : FontStyles.Normal;
                FontFamily = new FontFamily(_font.FontFamily.Name);
            }
        }
        /// <summary>
        /// True for any login user other than AccessUser.其他. For that user it is true unless the
        /// IsOperatorEnabled configuration value is exactly "0".
        /// </summary>
        public virtual bool IsOperatorEnabled
        {
            get
            {
                return !(CodeManager.Instance.GetLoginUser() == AccessUser.其他) || (VM.Utility.ConfigurationHelper.GetConfig("IsOperatorEnabled") != "0");
            }
        }

        #endregion

        #region 规避闪动
        /// <summary>
        /// The registered dependency properties back FitSize, UserCostomer and CornerRadius, with
        /// defaults true, an empty string and 0.
        /// </summary>
        public static readonly DependencyProperty FitSizeProperty = DependencyProperty.Register("FitSize", typeof(bool), typeof(BaseControl), new PropertyMetadata(true));
        public static readonly DependencyProperty UserCostomerProperty = DependencyProperty.Register("UserCostomer", typeof(string), typeof(BaseControl), new PropertyMetadata(""));
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(uint), typeof(BaseControl), new PropertyMetadata(0u));
        /// <summary>
        /// A process-wide cache for GetMaxSize shared by all instances. It is computed once and
        /// never refreshed, so screen changes after the first call are not seen.
        /// </summary>
        private static Size _maxSize = Size.Empty;
        #endregion

        #region Constructor

        /// <summary>
        /// The order matters. PreInit runs before the property list is built so that the filters it
        /// sets are used; then the load and unload handlers and the work-status subscription are
        /// attached. A failed subscription is logged and construction continues.
        /// </summary>
        public BaseControl()
        {
            PreInit();

            _properties = PropertyFilter.FilterProperties(GetType(), _propertyFilters);
            Loaded += this_Loaded;
            Unloaded += this_UnLoaded;

            try
            {
                // The subscription is made only if the SDK manager and its process manager already
                // exist at construction time. A control created before then gets no work-status
                // events.
                if (ServerSDKManager.serverSDKManager != null && ServerSDKManager.serverSDKManager.mProcessManager != null)
                {
                    ServerSDKManager.serverSDKManager.mProcessManager.OnWorkStatusCallBack += MProcessManager_OnWorkStatusCallBack;
                }
            }
            catch (Exception ex)
            {
                LogHelper.frontedLog.Error(ex);
            }

        }


        static BaseControl()
        {
            // Sets the default style key to BaseControl so the theme style registered for this
            // type is applied.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BaseControl), new FrameworkPropertyMetadata(typeof(BaseControl)));
        }


        #endregion

        #region Dispose
        #region  IDisposable Support
        private bool disposedValue = false;
        /// <summary>
        /// The body runs only once per instance. The disposing branch removes the work-status
        /// handler; while that handler is attached, the process manager's event holds a delegate
        /// that references this control.
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    try
                    {
                        if (ServerSDKManager.serverSDKManager != null && ServerSDKManager.serverSDKManager.mProcessManager != null)
                        {
                            ServerSDKManager.serverSDKManager.mProcessManager.OnWorkStatusCallBack -= MProcessManager_OnWorkStatusCallBack;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.frontedLog.Error(ex);
                    }

                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Explicit interface implementation, so callers reach it through an IDisposable reference
        /// or by calling Dispose(true) directly.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #endregion

        #region Method


        /// <summary>
        /// Returns a square whose side is the longer side of the screen with the largest pixel
        /// area. For example, screens of 2560x1440 and 1920x1080 give 2560x2560. With no screens
        /// the side is 3840. The first result is cached in _maxSize.
        /// </summary>
        public static Size GetMaxSize()
        {
            if (_maxSize != Size.Empty)
            {
                return _maxSize;
            }

            var maxScreen = System.Windows.Forms.Screen.AllScreens.OrderBy(p => p.Bounds.Width * p.Bounds.Height).LastOrDefault();
            var length = 3840;
            if (maxScreen != null)
            {
                length = maxScreen.Bounds.Width > maxScreen.Bounds.Height ? maxScreen.Bounds.Width : maxScreen.Bounds.Height;
            }
            _maxSize = new Size(length, length);
            return _maxSize;
        }

        /// <summary>
        /// Applies the same clamp to the new size reported in a size-change notification.
        /// </summary>
        public static Size GenrateRenderSize(SizeChangedInfo sizeInfo)
        {
            return GenrateRenderSize(new Size(sizeInfo.NewSize.Width, sizeInfo.NewSize.Height));
        }

        /// <summary>
        /// Clamps each dimension on its own into the range from 1 to the maximum side length.
        /// </summary>
        public static Size GenrateRenderSize(Size newSize)
        {
            Size maxSize = GetMaxSize();

            // 如果分辨率比较小，则设置宽高为最大的半径
            if (maxSize.Width < SystemParameters.PrimaryScreenWidth || maxSize.Width < SystemParameters.PrimaryScreenHeight)
            {
                // If the cached maximum is smaller than either side of the primary screen in WPF
                // units, the primary screen's longer side is used instead. For example, a cached
                // 1920 against a 2560x1440 primary screen gives 2560.
                double max = SystemParameters.PrimaryScreenWidth > SystemParameters.PrimaryScreenHeight ? SystemParameters.PrimaryScreenWidth : SystemParameters.PrimaryScreenHeight;

                maxSize = new Size(max, max);
            }

            if (newSize.Width > maxSize.Width)
            {
                newSize.Width = maxSize.Width;
            }

            if (newSize.Height > maxSize.Height)
            {
                newSize.Height = maxSize.Height;
            }

            // Values below 1, including zero and negative sizes, are raised to 1. NaN fails every
            // comparison here and passes through unchanged.
            if (newSize.Width < 1)
            {
                newSize.Width = 1;
            }

            if (newSize.Height < 1)
            {
                newSize.Height = 1;
            }

            return newSize;
        }

        /// <summary>
        /// Writes only in design mode with a XamlObject. A null value removes the attribute; any
        /// other value is stored through ToString.
        /// </summary>
        protected void SetValueToXaml(string property, object value)
        {
            if (!IsDesignMode || XamlObject == null)
            {
                return;
            }

            if (value == null)
            {
                XamlObject.XmlElement.RemoveAttribute(property);
            }
            else
            {
                XamlObject.XmlElement.SetAttribute(property, string.Empty, value.ToString());
            }
        }

        /// <summary>
        /// Returns an empty string outside design mode or without a XamlObject. Otherwise it
        /// returns the attribute text as stored by SetValueToXaml.
        /// </summary>
        protected string GetValueFromXaml(string property)
        {
            if (!IsDesignMode || XamlObject == null)
            {
                return string.Empty;
            }

            return XamlObject.XmlElement.GetAttribute(property);
        }

        /// <summary>
        /// Raises PropertyChanged first. Then, in design mode while the solution is not running, it
        /// queues a property-grid reload on the dispatcher. Any exception from the running check is
        /// swallowed, and the reload is simply skipped.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }

            try
            {
                var isRunning = (VmSolution.Instance?[""] as VMControls.Interface.IVMRun).IsRunning;
                if (IsDesignMode && !isRunning)
                {
                    this.Dispatcher.BeginInvoke(new Action(() => 
                    {
                        FrontendWindowInstanceHelper.GetFrontendWindow()?.GetPropertyGrid()?.PropertyGrid?.Reload();
                    }));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The default hook returns zero and leaves handled false, so every message passes on;
        /// subclasses override it to handle window messages.
        /// </summary>
        protected virtual IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            return IntPtr.Zero;
        }

        /// <summary>
        /// On the first load the HwndSource is looked up and cached. On later loads the cached
        /// source is reused, so the hook removed at unload is added again. If no HwndSource is
        /// found, nothing is hooked and the lookup is repeated on the next load.
        /// </summary>
        protected virtual void OnLoaded()
        {
            if (_hwnd != IntPtr.Zero)
            {
                _hwndSource?.AddHook(WndProc);
                return;
            }


            _hwndSource = PresentationSource.FromVisual(this) as HwndSource;
            if (_hwndSource == null)
            {
                return;
            }
            _hwnd = _hwndSource.Handle;
            _hwndSource.AddHook(WndProc);
        }

        /// <summary>
        /// Removes the hook only if a window handle was captured, which matches the cases where
        /// OnLoaded added it.
        /// </summary>
        protected virtual void OnUnLoaded()
        {
            if (_hwnd == IntPtr.Zero)
            {
                return;
            }

            _hwndSource?.RemoveHook(WndProc);
        }

        protected virtual void OnValueChanged()
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Design mode is detected first because OnLoaded's subclass overrides and
        /// CheckSizeDataToXml may depend on IsDesignMode.
        /// </summary>
        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            _isDesignMode = UIExtern.IsInDesignMode(this); //只能在Loaded中使用，否则无效
            OnLoaded();
            CheckSizeDataToXml();
        }

        private void this_UnLoaded(object sender, RoutedEventArgs e)
        {
            OnUnLoaded();
        }

        /// <summary>
        /// Passed to the dispatcher with BeginInvoke, so handlers run on the control's thread
        /// without blocking the caller. The SDK status is converted to WORKSTATUS through its
        /// integer value.
        /// </summary>
        private void MProcessManager_OnWorkStatusCallBack(VM.PlatformSDKCS.QualavexSdkDefine.QUALAVEX_MODULE_WORK_STAUS workStatusInfo)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                WorkStatusChanged?.Invoke(this, new ProcessStatusArgs((Apps.Data.WORKSTATUS)(int)(workStatusInfo.nWorkStatus), workStatusInfo.nProcessID, workStatusInfo.nExecuteCount));
            }));
        }

        /// <summary>
        /// Bold and italic map to the matching System.Drawing flags and combine; for example, bold
        /// italic gives Bold | Italic. Other weights, such as SemiBold, count as Regular.
        /// </summary>
        private System.Drawing.FontStyle GetFontStyle()
        {
            System.Drawing.FontStyle fontStyle = System.Drawing.FontStyle.Regular;
            if (FontWeight == FontWeights.Bold)
            {
                fontStyle = System.Drawing.FontStyle.Bold;
            }

            if (FontStyle == FontStyles.Italic)
            {
                fontStyle |= System.Drawing.FontStyle.Italic;
            }

            return fontStyle;
        }

        /// <summary>
        /// Runs synchronously on the dispatcher, so the thread raising the source's event waits
        /// until it finishes. The source and IsLoaded checks run inside the dispatched action, so
        /// they read the UI-thread state.
        /// </summary>
        private void Source_OnValueChanged(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (_source == null)
                {
                    return;
                }

                if (!IsLoaded)
                {
                    return;
                }

                OnValueChanged();
            }));
        }

        protected virtual void OnDataContextChanged()
        {
            if (BindingDataContextChanged != null)
            {
                BindingDataContextChanged(this, new EventArgs());
            }
        }

        protected virtual void OnBindingPathChanged()
        {
            if (BindingPathChanged != null)
            {
                BindingPathChanged(this, new EventArgs());
            }
        }

        protected virtual void PreInit() { }

        /// <summary>
        /// Adds a Size attribute in design mode only when the element has none or a blank one; an
        /// existing value is kept.
        /// </summary>
        private void CheckSizeDataToXml()
        {
            if (!IsDesignMode || XamlObject == null)
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(XamlObject.XmlElement.GetAttribute("Size")))
            {
                XamlObject.XmlElement.SetAttribute("Size", string.Empty, Size.ToString());
            }
        }

        /// <summary>
        /// Every layout size change refreshes _size through the clamp. In design mode with a
        /// XamlObject, the Size attribute is also rewritten and the property grid reloaded.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            _size = GenrateRenderSize(sizeInfo);
            if (!IsDesignMode || XamlObject == null)
            {
                return;
            }
            XamlObject.XmlElement.SetAttribute("Size", string.Empty, _size.ToString());

            if (IsDesignMode)
            {
                FrontendWindowInstanceHelper.GetFrontendWindow()?.GetPropertyGrid()?.PropertyGrid?.Reload();
            }
        }

        #endregion

        #region Pattern
        /// <summary>
        /// Type-level descriptor calls are passed to TypeDescriptor for the runtime type; only the
        /// property list is customised.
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
        /// The attribute filter argument is ignored, and both GetProperties overloads return the
        /// same filtered list.
        /// </summary>
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            return OnGetProperties();
        }

        /// <summary>
        /// Subclasses can override this to supply a different property list. The base version
        /// rebuilds the cached list only if it is null.
        /// </summary>
        protected virtual PropertyDescriptorCollection OnGetProperties()
        {
            return _properties ?? (_properties = PropertyFilter.FilterProperties(GetType(), _propertyFilters));
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return OnGetProperties();
        }

        /// <summary>
        /// Returns this control as the owner for every descriptor.
        /// </summary>
        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        /// <summary>
        /// The setter moves the ValueChanged subscription from the old source to the new one
        /// through WeakEventManager, so the source does not keep this control alive. Setting the
        /// same source does nothing, and setting null only unsubscribes, without raising
        /// BindingDataContextChanged.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public IDataSource BindingDataContext
        {
            get { return _source; }
            internal set
            {
                if (_source == value)
                {
                    return;
                }
                if (_source != null)
                {
                    WeakEventManager<IDataSource, EventArgs>.RemoveHandler(_source, nameof(IDataSource.ValueChanged), Source_OnValueChanged);
                }

                _source = value;

                if (_source == null)
                {
                    return;
                }

                WeakEventManager<IDataSource, EventArgs>.AddHandler(_source, nameof(IDataSource.ValueChanged), Source_OnValueChanged);
                // Raised synchronously on the dispatcher thread, even when the setter runs on
                // another thread.
                Dispatcher.Invoke(OnDataContextChanged);
            }
        }

        /// <summary>
        /// A plain backing field; setting it does not raise BindingPathChanged.
        /// </summary>
        [Editor(typeof(BindingPathCollectionEditor), typeof(string))]
        public virtual string BindingPath
        {
            get { return _bingdingPath; }
            set { _bingdingPath = value; }
        }
        /// <summary>
        /// 通过指定string获取指定属性的值
        /// </summary>
        /// <param name="Value"></param>
        /// <param name="ValueType"></param>
        /// <returns></returns>
        protected string GetVmIOValue(object Value, string ValueType)
        {
            // Only the first element is used: the strValue of the first entry for "string", the
            // first value for "int", and the first value formatted with N6 for "float". For
            // example, 1234.5f gives "1,234.500000" in an en-US culture. Any other type name or
            // array type returns an empty string. An empty array throws, which is logged and
            // yields an empty string.
            if (Value == null || string.IsNullOrWhiteSpace(ValueType))
            {
                return string.Empty;
            }

            try
            {
                if (ValueType == "string")
                {
                    // 若类型是string
                    QualavexSdkDefine.QUALAVEX_MODULE_STRING_VALUE_EX[] mValueEX = Value as QualavexSdkDefine.QUALAVEX_MODULE_STRING_VALUE_EX[];
                    if (mValueEX != null)
                    {
                        return mValueEX[0].strValue.ToString();
                    }
                }
                else if (ValueType == "int")
                {
                    // 若类型是int
                    int?[] mValueEX = Value as int?[];
                    if (mValueEX != null)
                    {
                        return mValueEX[0].ToString();
                    }
                }
                else if (ValueType == "float")
                {
                    // 若类型是float
                    float?[] mValueEX = Value as float?[];
                    if (mValueEX != null)
                    {
                        return System.Convert.ToDouble(mValueEX[0]).ToString("N6");
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.frontedLog.Error(ex);
            }

            return string.Empty;
        }
        /// <summary>
        /// 通过指定string获取指定属性的全部值
        /// </summary>
        /// <param name="value"></param>
        /// <param name="ValueType"></param>
        /// <returns></returns>
        protected string GetAllVmIOValue(object value, string ValueType)
        {
            // Joins every non-blank value with ";" and trims the trailing separator; for example,
            // int?[] {1, null, 3} gives "1;3". Unlike GetVmIOValue, numbers use their default
            // ToString rather than N6, and exceptions are not caught here.
            if (value == null || string.IsNullOrWhiteSpace(ValueType))
            {
                return string.Empty;
            }
            StringBuilder strb = new StringBuilder();
            if (ValueType == "string")
            {
                // 若类型是string
                QualavexSdkDefine.QUALAVEX_MODULE_STRING_VALUE_EX[] mValueEX = value as QualavexSdkDefine.QUALAVEX_MODULE_STRING_VALUE_EX[];
                if (mValueEX != null)
                {
                    foreach (QualavexSdkDefine.QUALAVEX_MODULE_STRING_VALUE_EX item in mValueEX)
                    {
                        if (!string.IsNullOrWhiteSpace(item.strValue))
                        {
                            strb.Append(item.strValue).Append(";");
                        }
                    }
                    if (strb.Length > 0)
                    {
                        strb.Remove(strb.Length - 1, 1);
                    }
                    return strb.ToString();
                }
            }
            else if (ValueType == "int" || ValueType == "float")
            {
                //若类型是int或者float
                System.Array array = value as System.Array;
                if (array != null)
                {
                    foreach (object item in array)
                    {
                        if (item != null)
                        {
                            strb.Append(item.ToString()).Append(";");
                        }
                    }
                }
                if (strb.Length > 0)
                {
                    strb.Remove(strb.Length - 1, 1);
                }
                return strb.ToString();
            }
            return string.Empty;
        }
        public virtual string BindGlobalVariable
        {
            get
            {
                return _bindGlobalVariable;
            }
            set
            {

            }
        }
        #endregion
    }
}
