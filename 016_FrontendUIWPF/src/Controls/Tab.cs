/*
 * A TabControl for a XAML designer that keeps its TabColumns list of TabColumnItem in step with
 * the design item's content collection, so that adding or removing tabs shows up both on screen
 * and in the document. On load it either rebuilds TabColumns from the XamlObject instance or
 * builds two default tabs. After that, ItemCount adds or removes tabs at the end. The second
 * selection change from a Tab turns off IsNeedLoadOrUnLoad on nested controls, and unload turns it
 * back on. Size changes, and font changes passed to every tab, are written back to the XAML
 * element, and the property grid gets a filtered property set.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Apps.Log;
using FrontendUI.WPF.Extension;
using System.Xml.Serialization;
using Apps.UIHelper.Extern;
using System.Collections.ObjectModel;
using ICSharpCode.WpfDesign.XamlDom;
using System.Windows.Media;
using VM.Utility;
using VM.Controls;
using ICSharpCode.WpfDesign;
using FrontendUI.WPF.Utility;
using VMControls.Interface;
using System.Reflection;
using VM.PlatformSDKCS;
using VM.User;

namespace FrontendUI.WPF.Controls
{
    public class Tab : TabControl, INotifyPropertyChanged, ICustomTypeDescriptor, IXamlObjectOwner, IFitSize
    {
        /// <summary>
        /// Gates the Unloaded handler. SetChildrenControlProperty sets it on nested tabs, false on
        /// the second selection change and true again on unload.
        /// </summary>
        public bool IsNeedLoadOrUnLoad
        {
            get { return _IsNeedLoadOrUnLoad; }
            set { _IsNeedLoadOrUnLoad = value; }
        }
        /// <summary>
        /// Design item for this control, resolved lazily on the first status change and then
        /// reused.
        /// </summary>
        private DesignItem selectedItem = null;
        /// <summary>
        /// 静态构造函数
        /// </summary>
        static Tab()
        {
            // The static constructor runs once before the first Tab is used, so TabColumnItem's
            // style metadata is also overridden before this class creates any tab.
            StyleHelper.OverrideMetadata(FrameworkElement.StyleProperty, typeof(Tab));
            StyleHelper.OverrideMetadata(FrameworkElement.StyleProperty, typeof(TabColumnItem));
        }  

        public Tab()
        {
            Initialized += Tab_Initialized;
            SelectionChanged += Tab_SelectionChanged;
            Loaded += Tab_Loaded;
            // When this tab may react, unloading turns the flag back on for every nested control
            // and resets the counter, so the next selection cycle filters from the start again.
            Unloaded += (s, e) =>
            {
                if (!IsNeedLoadOrUnLoad)
                {
                    return;
                }

                SetTabControlProperty(this, true);
                _iTab_SelectionChangedTimes = 0;
            };
        }

        private void Tab_Initialized(object sender, EventArgs e)
        {
            try
            {
                // Reset on initialization, so the first selection change of a new instance counts
                // as 1.
                _iTab_SelectionChangedTimes = 0;
            }
            catch (Exception exp)
            {
                LogHelper.frontedLog.Error(exp);
            }
        }

        private void Tab_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                //界面设计模式下复制时未改变ItemCount属性，运行的时候会多出两个Tab，进行以下修改
                if (TabColumns != null && TabColumns.Count == 0 && XamlObject != null && XamlObject.Instance != null && XamlObject.Instance is Tab && (XamlObject.Instance as Tab).Items.Count > 0)
                {
                    foreach (var item in (XamlObject.Instance as Tab).Items)
                    {
                        TabColumns.Add(item as TabColumnItem);
                    }
                    // Sets the field directly instead of ItemCount, so ChangeTab does not add or
                    // remove design items for tabs that already exist.
                    _itemCount = (uint)(TabColumns.Count);
                }
                else
                {
                    // A brand new tab gets two default tabs. The field is set before BuildTab
                    // because BuildTab only uses its argument and does not go through the
                    // ItemCount setter.
                    if (this.ItemCount == 0)
                    {
                        _itemCount = 2;

                        BuildTab(_itemCount);
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.frontedLog.Error(exp);
            }
        }
        /// <summary>
        /// 切换选项卡时触发事件：TabItem 1→TabItem 2→TabItem 3→TabItem1
        /// 每循环一次需要过滤四次，但是只需要处理事件过滤一次时的事件，其余事件需要过滤
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Tab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event, so selectors nested inside a tab page, such as a
            // ComboBox, also arrive here. Anything not raised by a Tab is marked handled and
            // ignored.
            if (sender == null || e == null)
            {
                return;
            }

            if (e.Source == null || !(e.Source is Tab))
            {
                e.Handled = true;
                return;
            }

            // Only the second event from a Tab is processed. For example, count 1 is filtered,
            // count 2 runs, and 3 and above are filtered until Unloaded or Initialized resets the
            // counter.
            _iTab_SelectionChangedTimes++;

            //过滤非首次响应的事件
            if (_iTab_SelectionChangedTimes != 2)
            {
                e.Handled = true;
                return;
            }

            //为https预览做的处理
            //页面加载完成后获取Children,因为不同分辨率获取到的tabItem不同，所以返回保存的前一个分辨率的TabControl直接操作
            SetTabControlProperty(e.Source as Tab, false);
            e.Handled = true;
        }

        /// <summary>
        /// Tab控件设置bool值
        /// </summary>
        /// <param name="tab"></param>
        private static void SetTabControlProperty(Tab tab,bool value)
        {
            if (tab == null)
            {
                return;
            }

            foreach (var item in tab.Items)
            {
                if (item != null && item is TabColumnItem)
                {
                    var tabitem = item as TabColumnItem;
                    if (tabitem.Content is Grid)
                    {
                        SetChildrenControlProperty((tabitem.Content as Grid).Children,value);
                    }
                }
            }
        }
        /// <summary>
        /// 设置GourpBox的bool值
        /// </summary>
        private static void SetGroupBoxProperty(GroupBox groupBox,bool value)
        {
            // A group box whose content is not a Grid is left untouched.
            if (groupBox == null || !(groupBox.Content is Grid))
            {
                return;
            }

            SetChildrenControlProperty((groupBox.Content as Grid).Children,value);
        }
        /// <summary>
        /// 设置子控件的bool值
        /// </summary>
        /// <param name="Children"></param>
        /// <param name="value"></param>
        private static void SetChildrenControlProperty(UIElementCollection Children,bool value)
        {
            // Only direct children of the Grid are visited. Controls placed inside any other panel
            // within the Grid are not reached.
            if (Children == null)
            {
                return;
            }

            foreach (var item in Children)
            {
                if (item is BaseControl)
                {
                    (item as BaseControl).IsNeedLoadOrUnLoad = value;
                }
                else if (item is Tab)
                {
                    (item as Tab).IsNeedLoadOrUnLoad = value;
                    // Nested tabs get both their own flag and their pages' controls updated, so
                    // the walk goes down through any depth of Tab and GroupBox.
                    SetTabControlProperty(item as Tab, value);
                }
                else if (item is GroupBox)
                {
                    (item as GroupBox).IsNeedLoadOrUnLoad = value;
                    SetGroupBoxProperty(item as GroupBox, value);
                }
            }
        }

        #region 状态响应用到的代码

        private void BaseWorkStatusChanged(object sender, VM.PlatformSDKCS.QualavexSdkDefine.QUALAVEX_MODULE_WORK_STAUS workstatu)
        {
            // Dispatcher.Invoke runs the work synchronously on the UI thread, because the design
            // item and the Items collections belong to it.
            this.Dispatcher.Invoke((Action)(() =>
            {
                if (selectedItem == null && XamlObject!=null)
                {
                    IComponentService componentServices = XamlObject.OwnerDocument.ServiceProvider.GetService(typeof(IComponentService)) as IComponentService;
                    DesignItem designItem = componentServices.GetDesignItem(this);
                    selectedItem = designItem;
                }
                if (selectedItem != null)
                {
                    foreach (var tabItem in ((selectedItem.View as Tab).Items))
                    {
                        foreach (var temp in ((tabItem as TabColumnItem).Content as Grid).Children)
                        {
                        }
                    }
                }
            }));
        }
        #endregion

        [field: NonSerialized()]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Registered with a default of true, so a Tab fits its size unless this is set otherwise.
        /// </summary>
        public static readonly DependencyProperty FitSizeProperty = DependencyProperty.Register(nameof(FitSize), typeof(bool), typeof(Tab), new PropertyMetadata(true));

        public bool FitSize
        {
            get { return (bool)GetValue(FitSizeProperty); }
            set { SetValue(FitSizeProperty, value); }
        }


        /// <summary>
        /// Property names handed to PropertyFilter.FilterProperties to build the set shown in the
        /// property grid.
        /// </summary>
        private static readonly string[] _propertyFilters = new[] { "Size", "Margin", "Font", "FitSize", "ItemCount", "BindingPathTabControlSources" };

        /// <summary>
        /// Built on the first descriptor request and reused for the rest of this instance's life.
        /// </summary>
        private PropertyDescriptorCollection _properties;

        public string TabItemData { get; set; }

        public XamlObject XamlObject { get; set; }
        
        /// <summary>
        /// Size.Empty marks a size that is not yet known. The getter and setter both branch on it.
        /// </summary>
        private Size _size = Size.Empty;

        public Size Size
        {
            get
            {
                // Derived lazily from Width and Height once both are set, truncated to whole
                // numbers. For example, 120.7 by 80.2 becomes 120 by 80.
                if (_size == Size.Empty && !double.IsNaN(this.Width) && !double.IsNaN(this.Height))
                {
                    _size = new Size((int)this.Width, (int)this.Height);
                }
                return _size;
            }
            set
            {
                // The incoming value is first passed through BaseControl.GenrateRenderSize, and
                // only that result is applied.
                var frontSize = BaseControl.GenrateRenderSize(value);

                var current = _size;

                // The first assignment applies both dimensions and returns without caching _size
                // or touching XAML. OnRenderSizeChanged later fills _size from the real layout.
                if (current == Size.Empty)
                {
                    Width = frontSize.Width;
                    Height = frontSize.Height;
                    return;
                }
                else
                {
                    // Relative change per axis. For example, current 200 by 100 and new 220 by 100
                    // give wspan 0.1 and hspan 0, so only Width is set.
                    var wspan = Math.Abs(frontSize.Width - current.Width) / current.Width;
                    var hspan = Math.Abs(frontSize.Height - current.Height) / current.Height;
                    if (wspan == 0 && hspan > 0)
                    {
                        Height = frontSize.Height;
                    }
                    else if (wspan > 0 && hspan == 0)
                    {
                        Width = frontSize.Width;
                    }
                    else if (wspan > 0 && hspan > 0)
                    {
                        // When both axes change, both are set. The axis with the larger relative
                        // change is applied first.
                        if (wspan > hspan)
                        {
                            Width = frontSize.Width;
                            Height = frontSize.Height;
                        }
                        else
                        {
                            Height = frontSize.Height;
                            Width = frontSize.Width;
                        }
                    }
                }

                // Caches the truncated result, then mirrors Width and Height into the XAML
                // element, which SetValueToXaml does only in design mode with a XamlObject.
                _size = new Size((int)Width, (int)Height);
                SetValueToXaml("Width", Width);
                SetValueToXaml("Height", Height);
            }
        }
        
        private string _BindingPathTabControlSources;
        /// <summary>
        /// https预览中模板功能样式绑定数据源
        /// </summary>
        [XmlIgnore, Editor(typeof(FrontendUI.WPF.Editors.TabControlSourcesEditor), typeof(string))]
        public string BindingPathTabControlSources
        {
            get { return _BindingPathTabControlSources; }
            set
            {
                _BindingPathTabControlSources = value;
            }
        }

        ObservableCollection<EditTabItem> _EditTabItems = new ObservableCollection<EditTabItem>();
        [XmlIgnore]
        public ObservableCollection<EditTabItem> EditTabItems
        {
            get { return _EditTabItems; }
            set
            {
                if (_EditTabItems == value)
                {
                    return;
                }

                _EditTabItems = value;
                // Only replacing the whole collection notifies here. Adding to or removing from it
                // raises the collection's own events.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EditTabItems"));
            }
        }

        /// <summary>
        /// 选项卡列表
        /// </summary>
        private ExpandableCollection<TabColumnItem> _TabColumns = new ExpandableCollection<TabColumnItem>();
        public ExpandableCollection<TabColumnItem> TabColumns
        {
            get
            {
                return _TabColumns;
            }

            set
            {
                // Replacing the list raises no PropertyChanged, so bindings to TabColumns do not
                // see BuildTab's new list through this property.
                if (_TabColumns == value)
                {
                    return;
                }

                _TabColumns = value;
            }
        }

        //防止多次点击而绘制多个Tab
        public ulong _iTab_SelectionChangedTimes = 0;

        /// <summary>
        /// 最多显示10个Tab
        /// </summary>
        private readonly uint _maxTabItemCount = 10;
        /// <summary>
        /// Number of tabs. Tab_Loaded sets it directly, and the ItemCount setter sets it only after
        /// ChangeTab has run.
        /// </summary>
        private uint _itemCount = 0;
        /// <summary>
        /// 子项个数
        /// </summary>
        public uint ItemCount
        {
            get { return _itemCount; }
            set
            {
                if (_itemCount == value)
                {
                    return;
                }

                // The accepted range is 2 to 10. For example, 1 or 11 triggers the validation
                // callback and an error message, and the old count stays.
                if (value > _maxTabItemCount || value <= 1)
                {
                    XamlPropertyValidationFunc.OnPropertyTransValidate(new object(), new PropertyTransValidateEventArgs("ItemCount"));
                    DorderixMessageBox.Show("Lang_ParamErr","Lang_OutOfRang",MessageIcons.Error,true);
                    return;
                }

                // ChangeTab must run before the field is updated, because it works out how many
                // tabs to add or remove from the old count.
                ChangeTab(value);
                _itemCount = value;
                OnPropertyChanged("ItemCount");
            }
        }
        private System.Drawing.Font _font;
        /// <summary>
        /// 选项卡标题字体属性
        /// </summary>
        [Editor(typeof(Editors.FontStyleEditor), typeof(System.Drawing.Font))]
        public System.Drawing.Font Font
        {
            get
            {
                // Built lazily from the WPF FontFamily, FontSize and style in pixel units, then
                // cached. Later WPF font changes are not reflected until a new Font is assigned.
                return _font ?? (_font = new System.Drawing.Font(this.FontFamily.ToString(), (float)this.FontSize,GetFontStyle(), System.Drawing.GraphicsUnit.Pixel));
            }
            set
            {
                // The previous font is disposed when a different font is assigned, including any
                // instance a caller got from the getter earlier.
                if(_font != null && !ReferenceEquals(_font, value))
                {
                    _font.Dispose();
                }
                _font = value;
                // Each tab receives the size, bold or normal weight, italic or normal style, and
                // family name. Other font style flags such as underline are not carried over.
                foreach (TabColumnItem item in TabColumns)
                {
                    item.TabItemFontSize = _font.Size;
                    item.TabItemFontWeight = _font.Bold ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
                    item.TabItemFontStyle = _font.Italic? System.Windows.FontStyles.Italic: System.Windows.FontStyles.Normal;
                    item.TabItemFontFamily = new System.Windows.Media.FontFamily(_font.FontFamily.Name);
                }
            }
        }

        public bool IsOperatorEnabled
        {
            // True unless the logged-in user is an Operator and the "IsOperatorEnabled" config
            // value is exactly "0".
            get { return CodeManager.Instance.GetLoginUser() != AccessUser.Operator || VM.Utility.ConfigurationHelper.GetConfig("IsOperatorEnabled") != "0";}
        }

        /// <summary>
        /// 设计模式下增删选项卡
        /// </summary>
        /// <param name="num"></param>
        private void ChangeTab(uint num)
        {
            // Uses the same 2 to 10 range as ItemCount. Without a XamlObject, which means outside
            // the designer, nothing changes.
            if (num > _maxTabItemCount || num <= 1)
            {
                return;
            }

            if (XamlObject == null)
            {
                return;
            }

            IComponentService componentService = XamlObject.OwnerDocument.ServiceProvider.GetService(typeof(IComponentService)) as IComponentService;
            DesignItem designItem = componentService.GetDesignItem(this);
            try
            {
                if (designItem == null)
                {
                    return;
                }

                // Shrinking removes from the end of both the design collection and TabColumns
                // together. For example, going from 5 to 3 removes the last two.
                if (num < _itemCount)
                {
                    for (int i = 0; i < _itemCount - num; i++)
                    {
                        designItem.ContentProperty.CollectionElements.RemoveAt(designItem.ContentProperty.CollectionElements.Count - 1);
                        TabColumns.RemoveAt(TabColumns.Count - 1);
                    }
                }
                else
                {
                    // Growing registers each new tab with the designer, adds it, and applies
                    // defaults before naming it. Names continue from the old count, so going from
                    // 3 to 5 adds Tab3 and Tab4.
                    for (int i = 0; i < num - _itemCount; i++)
                    {
                        var tabItem = new TabColumnItem();
                        DesignItem newItem = componentService.RegisterComponentForDesigner(tabItem);
                        designItem.ContentProperty.CollectionElements.Add(newItem);
                        designItem.Services.Component.SetDefaultPropertyValues(newItem);
                        designItem.Services.ExtensionManager.ApplyDefaultInitializers(newItem);
                        tabItem.TabItemName = "Tab" + (_itemCount + i).ToString();
                        TabColumns.Add(tabItem);
                    }
                }
            }
            catch (Exception exp)
            {
                // An exception is logged and not rethrown. Tabs already added or removed by then
                // stay that way.
                LogHelper.frontedLog.Error(exp);
            }
        }

        /// <summary>
        /// 设计模式下重新生成选项卡
        /// </summary>
        /// <param name="num"></param>
        private void BuildTab(uint num)
        {
            // Rebuilds from scratch with tabs named Tab0 to Tab(num-1). Without a XamlObject or a
            // design item, TabColumns ends up as an empty list.
            if (num > _maxTabItemCount || num <= 1)
            {
                return;
            }

            var list = new ExpandableCollection<TabColumnItem>();
            if (XamlObject != null)
            {
                IComponentService componentService = XamlObject.OwnerDocument.ServiceProvider.GetService(typeof(IComponentService)) as IComponentService;
                DesignItem designItem = componentService.GetDesignItem(this);
                try
                {
                    if (designItem != null)
                    {
                        designItem.ContentProperty.CollectionElements.Clear();
                        for (int i = 0; i < num; i++)
                        {
                            var tabItem = new TabColumnItem();
                            DesignItem newItem = componentService.RegisterComponentForDesigner(tabItem);
                            designItem.ContentProperty.CollectionElements.Add(newItem);
                            designItem.Services.Component.SetDefaultPropertyValues(newItem);
                            designItem.Services.ExtensionManager.ApplyDefaultInitializers(newItem);
                            tabItem.TabItemName = "Tab" + i.ToString();
                            list.Add(tabItem);
                        }
                    }
                }
                catch (Exception exp)
                {
                    LogHelper.frontedLog.Error(exp);
                }
            }

            this.Dispatcher.Invoke((Action)(() =>
            {
                // Swaps the whole list on the UI thread. The old TabColumnItem objects are simply
                // dropped from TabColumns.
                TabColumns = list;
            }));
        }

        public void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// 按照窗口大小比例动态改变子控件Size
        /// </summary>
        /// <param name="sizeInfo"></param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Caches the actual render size, which is not rounded unlike the Size setter, so the
            // next Size assignment compares against the laid-out size.
            base.OnRenderSizeChanged(sizeInfo);
            _size = sizeInfo.NewSize;
            if (!this.IsInDesignMode() || XamlObject == null)
            {
                return;
            }
            // In design mode the new size is written as a "Size" attribute and the property grid
            // is reloaded to show it.
            XamlObject.XmlElement.SetAttribute("Size", string.Empty, _size.ToString());

            // 通知属性面板刷新
            var frontendWindow = FrontendWindowInstanceHelper.GetFrontendWindow();
            frontendWindow?.GetPropertyGrid()?.PropertyGrid?.Reload();
        }

        private System.Drawing.FontStyle GetFontStyle()
        {
            // Only an exact Bold weight maps to Bold, so SemiBold gives Regular. Bold together
            // with Italic gives Bold|Italic.
            System.Drawing.FontStyle value = System.Drawing.FontStyle.Regular;
            if (this.FontWeight == System.Windows.FontWeights.Bold)
            {
                value = System.Drawing.FontStyle.Bold;
            }

            if (this.FontStyle == System.Windows.FontStyles.Italic)
            {
                value |= System.Drawing.FontStyle.Italic;
            }

            return value;
        }

        protected void SetValueToXaml(string property, object value)
        {
            if (!this.IsInDesignMode() || XamlObject == null)
            {
                return;
            }

            // A null value removes the attribute instead of writing an empty string.
            if (value == null)
            {
                XamlObject.XmlElement.RemoveAttribute(property);
            }
            else
            {
                XamlObject.XmlElement.SetAttribute(property, string.Empty, value.ToString());
            }
        }

        #region ICustomTypeDescriptor成员

        /// <summary>
        /// The descriptor members below delegate to TypeDescriptor for this type, except
        /// GetProperties and GetPropertyOwner.
        /// </summary>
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

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            // The attribute filter is ignored. Both GetProperties overloads return the same cached
            // filtered set.
            return OnGetProperties();
        }

        protected virtual PropertyDescriptorCollection OnGetProperties()
        {
            return _properties ?? (_properties = WPF.Helper.PropertyFilter.FilterProperties(this.GetType(), _propertyFilters));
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
        /// True by default, so a tab reacts to Unloaded until a parent's selection handling turns
        /// the flag off.
        /// </summary>
        private bool _IsNeedLoadOrUnLoad = true;
    }
}
