// Stand-in for the design surface of the WPF designer (ICSharpCode.WpfDesign.Designer, not served):
// it shows the layout's objects built from its XAML, selects what is clicked (the objects do not get
// the click), places the current tool's type in the panel clicked, deletes the selection and writes
// the layout back. No adorners,
// undo, snapping or moving by mouse.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Xaml;
using System.Xml;
using ICSharpCode.WpfDesign.Designer.Services;
using ICSharpCode.WpfDesign.Designer.Xaml;

namespace ICSharpCode.WpfDesign.Designer
{
    public class DesignSurface : ContentControl
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
        private string loadError;

        public DesignSurface()
        {
            DesignerProperties.SetIsInDesignMode(this, true);
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, (s, e) => Delete(),
                (s, e) => e.CanExecute = DesignContext != null && DesignContext.Services.Selection.SelectionCount > 0));
        }

        public DesignContext DesignContext { get; private set; }

        public event EventHandler DesignerLoaded;

        public event EventHandler DesignerUnLoading;

        public event EventHandler<ComponentsDeletingArgs> ComponentsDeleting;

        /// <summary>
        /// Shows the layout reader holds. A layout that does not load leaves the surface empty and is
        /// reported by GetErrorsMessage.
        /// </summary>
        public void LoadDesigner(XmlReader reader, XamlLoadSettings settings)
        {
            UnloadDesigner();
            loadError = null;
            object root;
            XmlDocument document = new XmlDocument();
            try
            {
                document.Load(reader);
                XamlXmlReaderSettings readerSettings = new XamlXmlReaderSettings { LocalAssembly = settings.DesignerAssemblies.FirstOrDefault() };
                root = System.Windows.Markup.XamlReader.Load(
                    new XamlXmlReader(new XmlNodeReader(document), System.Windows.Markup.XamlReader.GetWpfSchemaContext(), readerSettings));
            }
            catch (Exception e) when (e is XmlException || e is XamlException)
            {
                loadError = e.Message;
                return;
            }
            DesignContext = new DesignContext(document, root);
            foreach (KeyValuePair<Type, object> service in services)
                DesignContext.Services.AddService(service.Key, service.Value);
            DesignContext.Services.Selection.SelectionChanged += OnSelectionChanged;
            Content = root;
            DesignerLoaded?.Invoke(this, EventArgs.Empty);
        }

        public void UnloadDesigner()
        {
            if (DesignContext == null)
                return;
            DesignerUnLoading?.Invoke(this, EventArgs.Empty);
            DesignContext.Services.Selection.SelectionChanged -= OnSelectionChanged;
            Content = null;
            DesignContext = null;
        }

        /// <summary>Whether the last load failed; with showMessage the reason is shown too.</summary>
        public bool GetErrorsMessage(bool showMessage)
        {
            if (loadError != null && showMessage)
                System.Windows.MessageBox.Show(loadError);
            return loadError != null;
        }

        public string SaveDesignerToXamlCode()
        {
            StringWriter text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
                DesignContext.Document.XmlDocument.Save(writer);
            return text.ToString();
        }

        /// <summary>A service for this surface's design context, and for those of later loads.</summary>
        public void AddService(Type serviceInterface, object serviceInstance)
        {
            services[serviceInterface] = serviceInstance;
            DesignContext?.Services.AddService(serviceInterface, serviceInstance);
        }

        /// <summary>
        /// Deletes the selected items (never the root) from the collections that hold them, once
        /// the ComponentsDeleting handlers let it.
        /// </summary>
        public void Delete()
        {
            if (DesignContext == null)
                return;
            List<DesignItem> items = DesignContext.Services.Selection.SelectedItems.Where(item => item != DesignContext.RootItem).ToList();
            if (items.Count == 0)
                return;
            ComponentsDeletingArgs args = new ComponentsDeletingArgs(items, true);
            ComponentsDeleting?.Invoke(this, args);
            if (args.Cancel)
                return;
            foreach (DesignItem item in items)
            {
                DesignItemProperty content = FindItem(LogicalTreeHelper.GetParent(item.Component as DependencyObject))?.ContentProperty;
                if (content?.ValueOnInstance is System.Collections.IList)
                    content.CollectionElements.Remove(item);
            }
            DesignContext.Services.Selection.SetSelectedComponents(new DesignItem[0]);
        }

        /// <summary>
        /// A click selects the designed object under it (a tab item also becomes its tab control's
        /// page); with a creation tool it first places a new object of the tool's type at that point of
        /// the panel clicked, then the pointer tool is current again. The designed objects never get
        /// the click, so none runs while designed.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            if (DesignContext == null)
                return;
            e.Handled = true;
            DesignItem item = FindItem(e.OriginalSource as DependencyObject);
            IToolService tools = DesignContext.Services.Tool;
            if (tools.CurrentTool is CreateComponentTool tool)
            {
                DesignItem panel = item;
                while (panel != null && !(panel.Component is Panel))
                    panel = FindItem(ParentOf((DependencyObject)panel.Component));
                if (panel != null)
                    item = Place(tool.ComponentType, panel, e.GetPosition(panel.View));
                tools.CurrentTool = tools.PointerTool;
            }
            Focus();
            if (item?.Component is TabItem tabItem)
                tabItem.IsSelected = true;
            if (item != null)
                DesignContext.Services.Selection.SetSelectedComponents(new[] { item });
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            if (DesignContext != null)
                e.Handled = true;
        }

        private DesignItem Place(Type type, DesignItem panel, Point point)
        {
            IComponentService components = DesignContext.Services.Component;
            DesignItem item = components.RegisterComponentForDesigner(Activator.CreateInstance(type));
            panel.ContentProperty.CollectionElements.Add(item);
            item.Properties.GetProperty("HorizontalAlignment").SetValue(HorizontalAlignment.Left);
            item.Properties.GetProperty("VerticalAlignment").SetValue(VerticalAlignment.Top);
            item.Properties.GetProperty("Margin").SetValue(new Thickness(point.X, point.Y, 0, 0));
            components.SetDefaultPropertyValues(item);
            DesignContext.Services.ExtensionManager.ApplyDefaultInitializers(item);
            return item;
        }

        /// <summary>The design item of element or of its nearest designed ancestor on this surface.</summary>
        private DesignItem FindItem(DependencyObject element)
        {
            while (element != null && element != this)
            {
                DesignItem item = DesignContext.Services.Component.GetDesignItem(element);
                if (item != null)
                    return item;
                element = ParentOf(element);
            }
            return null;
        }

        private static DependencyObject ParentOf(DependencyObject element)
        {
            return element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
        }

        /// <summary>Tells the window (through the routed SelectionChanged its tab control gets) that the selection changed.</summary>
        private void OnSelectionChanged(object sender, EventArgs e)
        {
            RaiseEvent(new SelectionChangedEventArgs(Selector.SelectionChangedEvent, new object[0],
                DesignContext.Services.Selection.SelectedItems.Select(item => item.Component).ToList()));
        }

        public class ComponentsDeletingArgs : EventArgs
        {
            public ComponentsDeletingArgs(IEnumerable<DesignItem> items, bool direct)
            {
                Items = items;
                Direct = direct;
            }

            public IEnumerable<DesignItem> Items { get; }

            /// <summary>Deleted by the user rather than with a parent.</summary>
            public bool Direct { get; }

            public bool Cancel { get; set; }
        }
    }
}
