/*
 * Tab that shows one SubWindow's layout in a DesignSurface held as its Content. A DataContext
 * change looks up that SubWindow's DesignItem through the document's IComponentService. This links
 * the tab to its parent, the tab whose surface's DesignContext owns that item. Applying the
 * template hooks the surface's events, loads the Base64 Document (or the default layout) into the
 * surface and attaches the property grid. Save writes the surface back as Base64 XAML. A normal
 * close runs OnClosing, which can be cancelled and saves, then OnClose, which closes child tabs,
 * unloads the designer and removes the tab from its FrontTabControl.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using FrontendUI.WPF.Helper;
using ICSharpCode.WpfDesign;
using ICSharpCode.WpfDesign.Designer;
using VM.Controls;
using Mvvm.Commands;
using VM.Utility;

namespace FrontendUI.WPF.Controls.Design
{
    /// <summary>
    /// tabItem 模板实现
    /// </summary>
    [TemplatePart(Name = TemplatePart_CloseButton, Type = typeof(Button))]
    [TemplatePart(Name = TemplatePart_Content, Type = typeof(ContentPresenter))]
    public class FrontTabItem : TabItem, INotifyPropertyChanged
    {
        /// <summary>
        /// Template part names looked up in OnApplyTemplate. A template without them leaves the
        /// matching fields null.
        /// </summary>
        private const string TemplatePart_CloseButton = "PART_Close";
        private const string TemplatePart_Content = "Content";

        private Button _closeButton;
        private ContentPresenter _content;
        public static readonly DependencyProperty SelectCommandProperty =
         DependencyProperty.Register("SelectCommand", typeof(ICommand), typeof(FrontTabItem), new PropertyMetadata(null));
        /// <summary>
        /// Set by OnDataContextChanged and cleared by OnClose. While it is null the tab has no
        /// parent or children, and Save returns at once.
        /// </summary>
        private DesignItem _designItem;



        public FrontTabItem()
        {
            // Each instance gets its own command, which selects this tab.
            SelectCommand = new DelegateCommand(Select);
        }

        static FrontTabItem()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FrontTabItem),
                new FrameworkPropertyMetadata(typeof(FrontTabItem)));
            // Keeps DataContext inheriting as usual but adds OnDataContextChanged. This lets the
            // DesignItem, Depth and Text subscription follow each new SubWindow.
            FrameworkElement.DataContextProperty.OverrideMetadata(typeof(FrontTabItem),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, OnDataContextChanged));
        }

        public ICommand SelectCommand
        {
            get { return (ICommand)GetValue(SelectCommandProperty); }
            set { SetValue(SelectCommandProperty, value); }
        }

        /// <summary>
        /// Runs from SelectCommand and selects the tab if it is not already selected.
        /// </summary>
        void Select()
        {
            if (!IsSelected)
            {
                IsSelected = true;
            }
        }


        public void Save(bool savechild = false)
        {

            var designItem = DesignItem;
            if (designItem == null)
                return;

            // Children save first, each recursively with savechild true, so descendant SubWindows
            // hold current Documents before this surface is serialized.
            if (savechild)
            {
                var children = GetChildren();
                foreach (FrontTabItem child in children)
                {
                    child.Save(true);
                }
            }

            var property = designItem.Properties.GetProperty("Document");
            // The surface is serialized to XAML and Base64-encoded. The result is stored both on
            // the SubWindow and on the design item's Document property, so the parent surface's
            // XAML carries the same text.
            string code = DesignSurface.SaveDesignerToXamlCode();
            string docBase64 = Base64Helper.String2Base64(code);

            ((SubWindow)this.DataContext).Document = docBase64;
            property.SetValue(docBase64); //更新Document到xaml

        }

        private void SubWindowValueChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a Text change matters here, because Text feeds the tooltip path.
            if (e.PropertyName == "Text")
            {
                GenerateToolTip();
            }
        }
        public static void OnDataContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrontTabItem tab = d as FrontTabItem;
            if (tab == null)
                return;

            SubWindow newWindow = e.NewValue as SubWindow;
            SubWindow oldWindow = e.OldValue as SubWindow;
            // Detaching from the old SubWindow stops it from regenerating this tab's tooltip once
            // the tab has a different DataContext.
            if (oldWindow != null)
            {
                oldWindow.PropertyChanged -= tab.SubWindowValueChanged;
            }

            // Cleared first, so any early return below leaves the tab with no DesignItem rather
            // than the previous window's.
            tab._designItem = null;

            if (newWindow == null || newWindow.XamlObject == null)
                return;
            var doc = newWindow.XamlObject.OwnerDocument;

            if (doc == null)
                return;

            var componentService = doc.ServiceProvider.GetService(typeof (IComponentService)) as IComponentService;
            if (componentService != null)
            {
                tab._designItem = componentService.GetDesignItem(newWindow);
            }

            //设置深度
            int tabDepth = 0;
            FrontTabItem parent = tab;
            // Walks up through GetParentItem, which depends on the DesignItem set just above. A
            // tab with no parent tab gets depth 0, its child 1 and a grandchild 2.
            while (parent != null && parent.GetParentItem() != null)
            {
                parent = parent.GetParentItem();
                tabDepth++;
            }

            // The depth is copied to both the SubWindow and the tab; Parents sorts ancestors by
            // the tab's Depth.
            newWindow.Depth = tab.Depth = tabDepth;
            newWindow.PropertyChanged += tab.SubWindowValueChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnComponentsDeleting(object sender, DesignSurface.ComponentsDeletingArgs e)
        {
            if (!(sender is DesignSurface))
                return;

            // Only a direct deletion that includes a SubWindow asks for confirmation. Any answer
            // other than OK cancels the whole deletion, and no tab is closed.
            if (e.Direct)
            {
                var subwindows = e.Items.Where(p => p.ComponentType == typeof (SubWindow));
                if (subwindows.Any() &&
                    DorderixMessageBox.Show("Lang_Notice", "Lang_FrontendDeleteSubWindow", MessageButtons.OKCancle,
                        MessageIcons.Question, true, false) != DialogResult.OK)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // Each deleted component's tab, found by the component as its DataContext, is closed
            // with the same direct flag. Components without a tab are ignored by Remove.
            foreach (var designItem in e.Items)
            {
                if (designItem == null)
                    continue;
                FrontTabControl control = FrontendWindowInstanceHelper.GetFrontendWindow().GetTabControl();
                control?.Remove(designItem.Component, e.Direct);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Parts missing from the template leave the fields null and the close button unhooked.
            _closeButton = this.Template.FindName(TemplatePart_CloseButton, this) as Button;
            _content = this.Template.FindName(TemplatePart_Content, this) as ContentPresenter;
            if (_closeButton != null)
            {
                _closeButton.Click += CloseButton_Click;
            }

            // Surface setup happens only when a DataContext exists and the Content is a
            // DesignSurface. The load and unload handlers are attached before FillData loads the
            // document.
            if (DataContext != null)
            {
                if (DesignSurface != null)
                {
                    DesignSurface.DesignerLoaded += DesignerLoaded;
                    DesignSurface.DesignerUnLoading += DesignerUnLoaded;
                    FillData();
                    // Registers the frontend window's property grid as this surface's
                    // PropertyGridView service.
                    DesignSurface.AddService(typeof(ICSharpCode.WpfDesign.Designer.PropertyGrid.PropertyGridView),FrontendWindowInstanceHelper.GetFrontendWindow().GetPropertyGrid());
                    DesignSurface.ComponentsDeleting += OnComponentsDeleting;
                }
                // Runs after _content has been looked up, since GenerateToolTip does nothing
                // without it.
                GenerateToolTip();
            }
        }

        public DesignItem DesignItem
        {
            get { return _designItem; }
        }
        public static readonly DependencyProperty HighLightProperty =
           DependencyProperty.Register("HighLight", typeof(bool), typeof(FrontTabItem), new PropertyMetadata(false));
        /// <summary>
        /// 是否高亮显示
        /// </summary>
        public bool HighLight
        {
            get { return (bool)GetValue(HighLightProperty); }
            set { SetValue(HighLightProperty, value); }
        }

        public static readonly DependencyProperty DepthProperty =
          DependencyProperty.Register("Depth", typeof(int), typeof(FrontTabItem), new PropertyMetadata(0));
        /// <summary>
        /// 窗口层级深度
        /// </summary>
        public int Depth
        {
            get { return (int)GetValue(DepthProperty); }
            set { SetValue(DepthProperty, value); }
        }

        public FrontTabItem[] GetChildren()
        {
            // Children are tabs whose parent, by GetParentItem, is this tab. Without a DesignItem,
            // or without a frontend window, the result is an empty array.
            if (this.DesignItem == null)
                return new FrontTabItem[0];
            ItemCollection items = FrontendWindowInstanceHelper.GetFrontendWindow()?.GetTabControl().Items;
            if (items == null) return new FrontTabItem[0];
            return items.OfType<FrontTabItem>().Where(tab => tab.DesignSurface != null).Where(tab => tab.GetParentItem() == this).ToArray();
            
        }

        public object Text
        {
            get
            {
                // With a DataContext, it is cast to SubWindow and its Text is returned; otherwise
                // the Header is returned.
                if (this.DataContext != null)
                {
                    return ((SubWindow)this.DataContext).Text;
                }
                return Header;
            }
        }

        public FrontTabItem GetParentItem()
        {
            // The parent is the tab whose surface's DesignContext is the context that owns this
            // tab's DesignItem, that is, the surface the SubWindow component sits on. The first
            // such tab wins.
            if (DesignItem == null)
                return null;
            ItemCollection items = FrontendWindowInstanceHelper.GetFrontendWindow()?.GetTabControl().Items;
            if (items == null) return null;
            IEnumerable<FrontTabItem> collection = items.OfType<FrontTabItem>();
            if (collection == null) return null;
            return collection.Where(tab => tab.DesignSurface != null).FirstOrDefault(tab => tab.DesignSurface.DesignContext == this.DesignItem.Context);
        }

        /// <summary>
        /// 生成提示信息
        /// </summary>
        public void GenerateToolTip()
        {
            // Skipped until the template supplies the Content part.
            if (_content == null)
                return;

            // Ancestor headers, root first, each followed by a backslash, then this tab's text.
            // For example, parents "Main" and "Sub1" with text "Sub2" give Main\Sub1\Sub2.
            string toolTipPath = Parents.Select(p => p.Header.ToString())
                .Aggregate(string.Empty, (current, item) => current + string.Format(@"{0}\", item));
            toolTipPath += DataContext == null ? Header : Text;
            _content.ToolTip = toolTipPath;
            //这边赋值用header是无法进行数据绑定的.
            this.Tag = toolTipPath;
            // Notifies listeners of this tab's own Text property, whose value comes from the
            // SubWindow's Text.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Text"));
        }

        private FrontTabItem[] Parents
        {
            get
            {
                // Collects ancestors nearest first by following GetParentItem, then sorts them by
                // Depth so the root comes first.
                List<FrontTabItem> parentList = new List<FrontTabItem>();
                FrontTabItem parent = GetParentItem();
                while (parent != null)
                {
                    parentList.Add(parent);
                    parent = parent.GetParentItem();
                }
                return parentList.OrderBy(p => p.Depth).ToArray();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            RemoveSelf();
        }

        protected virtual void OnClosing(System.ComponentModel.CancelEventArgs e)
        {

            // Closing handlers may set Cancel. A cancelled close stops before any child is closed
            // or anything is saved.
            if (Closing != null)
            {
                Closing(this, e);
            }
            if (e.Cancel)
            {
                return;
            }
            if (this.DesignItem != null)
            {
                // Each child goes through its own non-direct close, so its Closing handlers run
                // and it saves itself before this tab saves.
                var children = this.GetChildren();
                foreach (FrontTabItem child in children)
                {
                    child.RemoveSelf();
                }
                Save();
            }
            OnClose(new EventArgs());
        }


        private void DesignerLoaded(object sender, EventArgs e)
        {
            DesignSurface surface = sender as DesignSurface;
            if (surface == null)
                return;
            // Hands the loaded surface's tool service to the frontend toolbox; DesignerUnLoaded
            // takes it back out.
            ToolBox tools = FrontendWindowInstanceHelper.GetFrontendWindow()?.GeToolBox();
            if (tools != null && surface.DesignContext != null)
                tools.InitToolBox(surface.DesignContext.Services.Tool);
        }

        /// <summary>
        /// 加载数据到设计界面
        /// </summary>
        public void FillData()
        {
            var win = DataContext as SubWindow;
            if (win == null) return;
            // A null or empty Document falls back to the default sub-window buffer; otherwise the
            // Base64 text is decoded to bytes.
            var buffer = string.IsNullOrEmpty(win.Document)
                ? DocumentManager.Instance().DefaultSubBuffer
                : Base64Helper.Base64ToBytesUTF8(win.Document);
            if (buffer != null)
                InitSurface(buffer);
        }

        public void InitSurface(byte[] buffer)
        {
            if (buffer == null)
                return;

            var settings = new ICSharpCode.WpfDesign.Designer.Xaml.XamlLoadSettings();
            // Lists this control library's assembly among the designer assemblies used for the
            // load.
            settings.DesignerAssemblies.Add(this.GetType().Assembly);

            // The stream and reader are disposed as soon as LoadDesigner returns.
            using (var ms = new System.IO.MemoryStream(buffer))
            {
                using (var xamlreader = System.Xml.XmlReader.Create(ms))
                {
                    DesignSurface.LoadDesigner(xamlreader, settings);
                }
            }

            if (DesignSurface.GetErrorsMessage(true))
            {
                // A document that does not load gives way to the default sub-window layout; loading
                // the same document again would fail again without end.
                if (buffer != DocumentManager.Instance().DefaultSubBuffer)
                    InitSurface(DocumentManager.Instance().DefaultSubBuffer);
            }
            else
            {
                if (FrontendWindowInstanceHelper.GetFrontendWindow() != null)
                {
                    var pg = FrontendWindowInstanceHelper.GetFrontendWindow().GetPropertyGrid();
                    // After a successful load, the property grid shows the one selected item, or
                    // nothing when zero or several items are selected.
                    pg.SelectedItems = DesignSurface.DesignContext.Services.Selection.SelectionCount == 1
                        ? new List<DesignItem>() {DesignSurface.DesignContext.Services.Selection.PrimarySelection}
                        : null;

                }
            }
        }

        private void DesignerUnLoaded(object sender, EventArgs e)
        {
            DesignSurface surface = sender as DesignSurface;
            if (surface == null)
                return;
            ToolBox tools = FrontendWindowInstanceHelper.GetFrontendWindow()?.GeToolBox();
            if (tools != null && surface.DesignContext != null)
                tools.RemoveToolService(surface.DesignContext.Services.Tool);
        }

        internal void RemoveSelf(bool direct = false)
        {
            // With direct, the Closing event, the cancel check and the save are skipped, and the
            // tab goes straight to teardown.
            if (direct)
            {
                OnClose(new EventArgs());
            }
            else
            {
                OnClosing(new System.ComponentModel.CancelEventArgs(false));
            }
        }

        protected virtual void OnClose(EventArgs e)
        {
            // Children are closed first, directly, while DesignItem is still set, because
            // GetChildren depends on it.
            if (this.DesignItem != null)
            {
                var children = this.GetChildren();
                foreach (FrontTabItem child in children)
                {
                    child.RemoveSelf(true);
                }
            }
            if (_closeButton != null)
            {
                _closeButton.Click -= CloseButton_Click;
            }

            // Cleared before the rest of the teardown; from here on the tab has no parent or
            // children.
            _designItem = null;
            var surface = DesignSurface;
            ToolBox tools = FrontendWindowInstanceHelper.GetFrontendWindow()?.GeToolBox();
            if (tools != null && surface != null && surface.DesignContext != null)
                tools.RemoveToolService(surface.DesignContext.Services.Tool);

            // Removing a handler that was never attached, as when OnApplyTemplate skipped surface
            // setup, has no effect.
            if (surface != null)
            {
                DesignSurface.DesignerLoaded -= DesignerLoaded;
                DesignSurface.DesignerUnLoading -= DesignerUnLoaded;
                DesignSurface.ComponentsDeleting -= OnComponentsDeleting;
                surface.UnloadDesigner(); //先卸载
            }

            this.Content = null;
            // The owning FrontTabControl is found by walking the visual tree, not through the
            // TabControl property. If none is found, the tab is not removed from any Items
            // collection.
            var parent = GetParentObject<FrontTabControl>(this);
            parent?.Items.Remove(this);
            // Closing handlers are dropped without being raised, so no later close can be
            // cancelled by them.
            if (Closing != null)
            {
                foreach (Delegate handler in Closing.GetInvocationList())
                {
                    Closing -= (CancelEventHandler)handler;
                }
                Closing = null;
            }
            // Closed is raised once, after the tab has left Items, and then every handler is
            // removed.
            if (Closed != null)
            {
                Closed(this, e);
                if (Closed != null)
                {
                    foreach (Delegate handler in Closed.GetInvocationList())
                    {
                        Closed -= (EventHandler)handler;
                    }
                }
                Closed = null;
            }
            BindingOperations.ClearBinding(this, TabItem.HeaderProperty);
            // Setting DataContext to null runs OnDataContextChanged, which detaches this tab from
            // the SubWindow's PropertyChanged.
            this.DataContext = null;
        }


        public T GetParentObject<T>(DependencyObject obj) where T : FrameworkElement
        {
            // Climbs visual parents until one is of type T; returns null when the root is reached
            // without a match.
            DependencyObject parent = VisualTreeHelper.GetParent(obj);
            while (parent != null)
            {
                if (parent is T)
                {
                    return (T)parent;
                }
                parent = VisualTreeHelper.GetParent(parent);
            }
            return default(T);
        }


        /// <summary>
        /// Null whenever Content is not a DesignSurface. In that case OnApplyTemplate skips surface
        /// setup, and the tab is left out of parent and child lookups.
        /// </summary>
        public DesignSurface DesignSurface { get { return Content as DesignSurface; } }

        /// <summary>  
        /// 事件：当前项关闭时发生                 
        /// </summary> 
        public event CancelEventHandler Closing;
        /// <summary>
        /// 是否能够关闭窗口
        /// </summary>
        public static readonly DependencyProperty ClosAbleProperty =
            DependencyProperty.Register("ClosAble", typeof(bool), typeof(FrontTabItem), new PropertyMetadata(false));
        public bool ClosAble
        {
            get { return (bool)GetValue(ClosAbleProperty); }
            set { SetValue(ClosAbleProperty, value); }
        }
        public event EventHandler Closed;
        /// <summary>
        /// Taken from the frontend window rather than the visual parent; null when there is no
        /// frontend window.
        /// </summary>
        public FrontTabControl TabControl
        {
            get
            {
                return FrontendWindowInstanceHelper.GetFrontendWindow()?.GetTabControl();
            }
        }


    }
}
