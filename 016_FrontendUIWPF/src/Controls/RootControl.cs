/*
 * The root grid of a designed form, used both at runtime and on the design surface. Design mode is
 * captured on Loaded. At runtime, unloading closes the dialogs of SubWindow children, and each
 * render-size change rescales the margins of child controls, and their sizes where IFitSize allows
 * it, in proportion to the root. On the design surface a size change instead writes Size to the
 * XAML element and reloads the property grid. GetAllUIElementList flattens the children for both
 * rescaling and Dispose; the class also generates unique sub-window names and exposes a filtered
 * property list.
 */
using Apps.Localization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Apps.UIHelper.Extern;
using FrontendUI.WPF.Controls.Design;
using FrontendUI.WPF.Extension;
using FrontendUI.WPF.Helper;
using ICSharpCode.WpfDesign.Designer;
using ICSharpCode.WpfDesign.XamlDom;
using Point = System.Windows.Point;
using Popup = System.Windows.Controls.Primitives.Popup;
using Size = System.Windows.Size;

namespace FrontendUI.WPF.Controls
{
    public class RootControl : Grid, ICustomTypeDescriptor, IXamlObjectOwner,IDisposable {

         /// <summary>
         /// Suffix for the next generated sub-window name; it starts at 1 and only grows, so the
         /// names of removed windows are not handed out again.
         /// </summary>
         private int index = 1;
        private bool disposedValue = false; // 要检测冗余调用
        public RootControl() {
            // IsDesignMode reads false until this handler runs, so any check made before the first
            // Loaded takes the runtime path.
            Loaded += (s,e)=> _isDesignMode = UIExtern.IsInDesignMode(this);
            // At runtime, the dialogs of direct SubWindow children that are open and not already
            // closing are closed when the root leaves the tree.
            Unloaded += (s,e)=> {
                if (IsDesignMode) return;
                var ws = Children.OfType<SubWindow>();
                foreach(var w in ws) {
                    if (w._dialog != null && !w._dialog.IsClosing) {
                        w._dialog.Close();//自动关闭!
                    }
                }
            };
        }

        private Size _size = Size.Empty;

        /// <summary>
        /// Names kept in the property grid; a subclass can change this protected field, but only
        /// before the first OnGetProperties call caches the result.
        /// </summary>
        protected string[] _propertyFilters = new string[] { "Size", "Background", "HeaderBrush" };

        static RootControl()
        {
             StyleHelper.OverrideMetadata(FrameworkElement.StyleProperty, typeof(RootControl));
        }

        /// <summary>
        /// Runs once: it disposes every IDisposable element from GetAllUIElementList, including
        /// controls inside IFitSize group boxes and tab pages, then marks the object disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    foreach(var uiElement in GetAllUIElementList())
                    {
                        if (uiElement is IDisposable)
                        {
                            var uidisposable = uiElement as IDisposable;
                            uidisposable.Dispose();
                        }
                    }

             
                }

                disposedValue = true;
            }
        }

        // 添加此代码以正确实现可处置模式。
        void IDisposable.Dispose()
        {
            // 请勿更改此代码。将清理代码放入以上 Dispose(bool disposing) 中。
            Dispose(true);
        }


        #region Member
        /// <summary>
        /// 是否进行渲染，如果未加载或者未显示时可以节约资源
        /// </summary>
        public bool Render
        {
            get
            {
                // Dispatcher.Invoke lets this be read from any thread. At runtime it is true when
                // the control is loaded and visible; in design mode the selected tab must also
                // show a DesignSurface whose root component is this control.
                return Dispatcher.Invoke(() =>
                {
                    if (!IsLoaded || !IsVisible) return false;
                    if (!IsDesignMode) return true;

                    if (TabControl == null) return false;
                    var ds = TabControl.SelectedContent as DesignSurface;
                    if (ds == null) return false;
                    return ds.DesignContext.RootItem.Component == this;
                });
            }
        }

        private FrontTabControl _curTabControl;

        public FrontTabControl TabControl
        {
            get
            {
                // Fetched lazily from the frontend window and cached; a null result is fetched
                // again on the next read.
                if (_curTabControl == null)
                {
                    _curTabControl = FrontendWindowInstanceHelper.GetInstance().GetTabControl();
                }
                return _curTabControl;
            }
        }
        public XamlObject XamlObject { get; set; }

        private bool? _isDesignMode = null;

        /// <summary>
        /// 判断是否在设计模式
        /// </summary>
        public bool IsDesignMode
        {
            get { return _isDesignMode != null && _isDesignMode.Value; }
        }

        public Size Size
        {
            get
            {
                if (_size == Size.Empty && !double.IsNaN(Width) && !double.IsNaN(Height))
                {
                    _size = new Size((int)Width, (int)Height);//uniform
                }
                return _size;
            }
            set
            {
                // Each axis is clamped to between 1 and BaseControl.GetMaxSize(), e.g. with a 1920
                // x 1080 maximum, 3000 x 0 becomes 1920 x 1.
                var newValue = value;
                var maxSize = BaseControl.GetMaxSize();
                if (newValue.Width > maxSize.Width)
                {
                    newValue.Width = maxSize.Width;
                }
                if (newValue.Height > maxSize.Height)
                {
                    newValue.Height = maxSize.Height;
                }
                if (newValue.Width < 1)
                {
                    newValue.Width = 1;
                }
                if (newValue.Height < 1)
                {
                    newValue.Height = 1;
                }
                var previousize = _size;
                // With no earlier size, both clamped axes are taken as given.
                if (previousize == Size.Empty)
                {
                    Width = newValue.Width;
                    Height = newValue.Height;
                }
                else
                {
                    // Going from 800 x 600 to 800 x 700 assigns only Height; when both axes
                    // change, both are set, the one with the larger relative change first.
                    var spanx = Math.Abs(newValue.Width - previousize.Width);
                    var ratiox = spanx / previousize.Width;
                    var spany = Math.Abs(newValue.Height - previousize.Height);
                    var ratioy = spany / previousize.Height;
                    if (ratiox == 0d && ratioy > 0d)
                    {
                        Height = newValue.Height;
                    }
                    else if (ratiox > 0d && ratioy == 0d)
                    {
                        Width = newValue.Width;
                    }
                    else if (ratiox > 0d && ratioy > 0d)
                    {
                        if (ratiox > ratioy)
                        {
                            Width = newValue.Width;
                            Height = newValue.Height;
                        }
                        else
                        {
                            Height = newValue.Height;
                            Width = newValue.Width;
                        }
                    }
                }
                // Unlike the early return in PicBox.Size, the cache is refreshed on every path,
                // and nothing is written to XAML.
                _size = new Size((int)Width, (int)Height);
            }
        }

        /// <summary>
        /// 当前使用的控件的头颜色!
        /// </summary>
        public static readonly DependencyProperty HeaderBrushProperty =
            DependencyProperty.Register("HeaderBrush", typeof(Brush), typeof(RootControl), new PropertyMetadata(null));

        public Brush HeaderBrush
        {
            get { return (Brush)GetValue(HeaderBrushProperty); }
            set { SetValue(HeaderBrushProperty, value); }
        }
        #endregion

        #region 窗口管理
        private static string ChildInterface
        {
            // Localized prefix for sub-window names, read again on each call.
            get { return AppLocalizationService.GetLang("Lang_ChildInterface"); }
        }

        /// <summary>
        /// Tries the prefix plus index and, on a clash, bumps index and recurses until a name is
        /// free: with prefix+"1" taken and index at 1, it returns prefix+"2" and leaves index at 3.
        /// </summary>
        internal string GenrateSubWindowName()
        {
            var windowName = string.Format("{0}{1}", ChildInterface, index);
            if (ExistSubWindow(windowName))
            {
                index += 1;
                return GenrateSubWindowName();
            }
            index += 1;
            return windowName;
        }

        internal bool ExistSubWindow(string name)
        {
            // Only direct SubWindow children are checked, by their Text.
            return Children.OfType<SubWindow>().Any(p => p.Text == name);
        }
        #endregion

        #region events
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // A mouse press that reaches the root, including one bubbling up unhandled from a
            // child, clears keyboard focus.
            Keyboard.ClearFocus();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // The cache follows the render size before anything below reads it.
            _size = BaseControl.GenrateRenderSize(sizeInfo);

            // On the design surface no children are rescaled; the property grid is reloaded and
            // the new size is written to the Size attribute.
            if (IsDesignMode)//需要重新刷新属性网格!
            {
                FrontendWindowInstanceHelper.GetFrontendWindow()?.GetPropertyGrid()?.PropertyGrid?.Reload();
                if (XamlObject == null)
                    return;
                XamlObject.XmlElement.SetAttribute("Size", string.Empty, _size.ToString());
                return;
            }

            // Nothing is rescaled before loading, or when the new or the previous size is zero or
            // less on both axes; a size with only one zero axis still passes.
            if (!IsLoaded) return; //未完成加载
            if (sizeInfo.NewSize.Width <= 0 && sizeInfo.NewSize.Height <= 0)
                return;
            if (sizeInfo.PreviousSize.Width <= 0 && sizeInfo.PreviousSize.Height <= 0)
                return;

            var oldv = sizeInfo.PreviousSize;
            var newv = _size;
         
            // The scales compare the new cached size with the previous render size, e.g. 800 x 600
            // to 1000 x 600 gives 1.25 and 1.0, so a child with a left margin of 80 moves to 100;
            // a zero previous width or height gives infinity and stops here.
            var scale1 = newv.Width/oldv.Width;
            var scale2 = newv.Height/oldv.Height;
            if (double.IsInfinity(scale1) || double.IsInfinity(scale2))
                return;

            // The rescale is queued on the dispatcher instead of running inside this layout
            // callback, so it happens after the current handler returns.
            Task.Run(() =>
            {
                Dispatcher.BeginInvoke(new Action(()=>{
                    foreach (var child in GetAllUIElementList())
                    {
                        AutoChangeSize(child, scale1, scale2);
                    }
                }));
            });
         

        }

        /// <summary>
        /// Returns the element itself first. For a GroupBox implementing IFitSize whose Content is
        /// a Grid, or a TabControl implementing IFitSize whose TabItem pages hold a Grid, it then
        /// adds the flattened grid children recursively. Any other element is returned alone
        /// without descending, so a plain GroupBox contributes only itself.
        /// </summary>
        internal List<object> GetAllChildrenUIElementList(object uIElement)
        {
            List<object> uiElementList = new List<object>();
            if (uIElement is IFitSize && uIElement is GroupBox)
            {
                uiElementList.Add(uIElement);
                //开始获取内部
                if ((uIElement as GroupBox).Content is Grid)
                {
                    foreach (var uiInChldren in ((uIElement as GroupBox).Content as Grid).Children)
                    {
                        uiElementList.AddRange(GetAllChildrenUIElementList(uiInChldren));
                    }
                }

            }
            else if (uIElement is IFitSize && uIElement is TabControl)
            {
                uiElementList.Add(uIElement);
                foreach (var item in (uIElement as TabControl).Items)
                {
                    TabItem tabItem = item as TabItem;

                    if (tabItem != null && tabItem != null && tabItem.Content != null)
                    {
                        var grid = tabItem.Content as Grid;
                        if (grid != null)
                        {
                            foreach (var gridChildren in grid.Children)
                            {
                                uiElementList.AddRange(GetAllChildrenUIElementList(gridChildren));
                            }
                        }
                    }
                }
            }
            else
            {
                uiElementList.Add(uIElement);
            }

            return uiElementList;
        }

        /// <summary>
        /// Flattens each direct child with GetAllChildrenUIElementList, listing containers ahead of
        /// their contents.
        /// </summary>
        internal List<object> GetAllUIElementList()
        {
            List<object> uiElementList = new List<object>();
            foreach (var child in Children)
            {
                uiElementList.AddRange(GetAllChildrenUIElementList(child));
            }
            return uiElementList;
        }

        /// <summary>
        /// Elements that are not a Control are skipped. The margin keeps only the scaled Left and
        /// Top and sets Right and Bottom to 0, so controls are placed from the top-left corner.
        /// </summary>
        private void AutoChangeSize(object child, double scale1, double scale2)
        {
            var c = child as Control;
            if (c == null) return;
            var locatePoint=new Point(c.Margin.Left * scale1, c.Margin.Top * scale2);

            Dispatcher.Invoke(() => c.Margin = new Thickness(locatePoint.X, locatePoint.Y, 0, 0));
            // The size is scaled only if the child, or failing that its content, implements
            // IFitSize with FitSize true; a child that implements IFitSize with FitSize false
            // stops here even when its content would allow scaling. A Width or Height that is NaN
            // (Auto) stays NaN after multiplying.
            var uielement = child as IFitSize;
            var ucontent = ((child as ContentControl)?.Content) as IFitSize;
            if (uielement == null && ucontent == null)
                return;
            if (uielement != null)
            {
                if (!uielement.FitSize)
                    return;
                Dispatcher.Invoke(() =>
                {
                    c.Width = c.Width * scale1;
                    c.Height = c.Height * scale2;
                });
            }
            else if (ucontent != null)
            {
                if (!ucontent.FitSize)
                    return;
                Dispatcher.Invoke(() =>
                {
                    c.Width = c.Width * scale1;
                    c.Height = c.Height * scale2;
                });
                // When the permission came from the content, a ContentControl content is scaled
                // too, so both the wrapper and the inner control change size.
                var childContent = (child as ContentControl)?.Content as ContentControl;
                if (childContent == null) return;
                Dispatcher.Invoke(() =>
                {
                    childContent.Width = childContent.Width * scale1;
                    childContent.Height = childContent.Height * scale2;
                });
            }
        }

        /// <summary>
        /// Synchronous variant for callers that know both sizes: 800 x 600 to 400 x 300 halves
        /// every margin and, where allowed, every size; a zero old width or height gives infinity
        /// and returns without changes.
        /// </summary>
        internal void AutoChangeSize(Size oldsize, Size newsize)
        {
            var scale1 = newsize.Width / oldsize.Width;
            var scale2 = newsize.Height / oldsize.Height;
            if (double.IsInfinity(scale1) || double.IsInfinity(scale2))
                return;

            foreach (var child in GetAllUIElementList())
            {
                AutoChangeSize(child, scale1, scale2);
            }
        }

        #endregion

        #region ICustomTypeDescriptor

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

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            return OnGetProperties();
        }

        /// <summary>
        /// Both GetProperties overloads return this cached collection and ignore the attribute
        /// filter.
        /// </summary>
        protected virtual PropertyDescriptorCollection OnGetProperties()
        {
            return _properties ?? (_properties = PropertyFilter.FilterProperties(GetType(), _propertyFilters));
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return OnGetProperties();
        }

        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        private PropertyDescriptorCollection _properties;

        #endregion
    }
}
