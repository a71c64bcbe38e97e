// Stand-in for the design context and its services of the WPF designer (ICSharpCode.WpfDesign, not
// served): the layout being designed, the design item of each object, the selection (what it is
// given) and the current tool. No extension registers defaults; the one initializer gives a
// header-and-content control with no content a Grid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;
using ICSharpCode.WpfDesign.XamlDom;

namespace ICSharpCode.WpfDesign
{
    /// <summary>One layout being designed.</summary>
    public class DesignContext
    {
        private readonly ComponentService components;

        /// <summary>
        /// Gives each object of root, the tree read from document, the design item of its element:
        /// the children of a property element (&lt;Grid.RowDefinitions&gt;) and the content
        /// children of an element are matched in order to the objects of that property.
        /// </summary>
        public DesignContext(XmlDocument document, object root)
        {
            components = new ComponentService(this);
            Services = new ServiceContainer(components);
            Document = new XamlDocument(document, Services);
            RootItem = Map(document.DocumentElement, root);
        }

        public DesignItem RootItem { get; }

        public ServiceContainer Services { get; }

        public XamlDocument Document { get; }

        private DesignItem Map(XmlElement element, object instance)
        {
            DesignItem item = components.Register(instance, element);
            List<XmlElement> content = new List<XmlElement>();
            foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
            {
                int dot = child.LocalName.IndexOf('.');
                if (dot < 0)
                    content.Add(child);
                else
                    MapValues(instance, child.LocalName.Substring(dot + 1), child.ChildNodes.OfType<XmlElement>().ToList());
            }
            string contentProperty = instance.GetType().GetCustomAttribute<ContentPropertyAttribute>(true)?.Name;
            if (contentProperty != null)
                MapValues(instance, contentProperty, content);
            return item;
        }

        private void MapValues(object owner, string propertyName, List<XmlElement> elements)
        {
            object value = TypeDescriptor.GetProperties(owner.GetType())[propertyName]?.GetValue(owner);
            List<object> values = value is IEnumerable list && !(value is string) ? list.Cast<object>().ToList() : new List<object> { value };
            for (int i = 0; i < elements.Count && i < values.Count; i++)
            {
                if (values[i] != null && values[i].GetType().Name == elements[i].LocalName)
                    Map(elements[i], values[i]);
            }
        }
    }

    /// <summary>The design services of a context; also the service provider of its XamlDocument.</summary>
    public class ServiceContainer : IServiceProvider
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        internal ServiceContainer(IComponentService component)
        {
            AddService(typeof(SelectionService), new SelectionService());
            AddService(typeof(IToolService), new ToolService());
            AddService(typeof(IComponentService), component);
            AddService(typeof(ExtensionManager), new ExtensionManager());
        }

        public SelectionService Selection
        {
            get { return (SelectionService)GetService(typeof(SelectionService)); }
        }

        public IToolService Tool
        {
            get { return (IToolService)GetService(typeof(IToolService)); }
        }

        public IComponentService Component
        {
            get { return (IComponentService)GetService(typeof(IComponentService)); }
        }

        public ExtensionManager ExtensionManager
        {
            get { return (ExtensionManager)GetService(typeof(ExtensionManager)); }
        }

        public void AddService(Type serviceInterface, object serviceInstance)
        {
            services[serviceInterface] = serviceInstance;
        }

        public object GetService(Type serviceType)
        {
            object service;
            services.TryGetValue(serviceType, out service);
            return service;
        }
    }

    /// <summary>The selected design items: what SetSelectedComponents was last given.</summary>
    public class SelectionService
    {
        private List<DesignItem> selection = new List<DesignItem>();

        public event EventHandler SelectionChanged;

        public DesignItem PrimarySelection
        {
            get { return selection.FirstOrDefault(); }
        }

        public int SelectionCount
        {
            get { return selection.Count; }
        }

        public ICollection<DesignItem> SelectedItems
        {
            get { return selection.AsReadOnly(); }
        }

        public void SetSelectedComponents(ICollection<DesignItem> components)
        {
            selection = components == null ? new List<DesignItem>() : components.Where(item => item != null).ToList();
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>What a click on the design surface does.</summary>
    public interface ITool
    {
    }

    public interface IToolService
    {
        /// <summary>The tool that selects what is clicked.</summary>
        ITool PointerTool { get; }

        ITool CurrentTool { get; set; }

        event EventHandler CurrentToolChanged;
    }

    internal class ToolService : IToolService
    {
        private sealed class Pointer : ITool
        {
        }

        private ITool currentTool;

        public ToolService()
        {
            PointerTool = currentTool = new Pointer();
        }

        public ITool PointerTool { get; }

        public ITool CurrentTool
        {
            get { return currentTool; }
            set
            {
                if (value == currentTool)
                    return;
                currentTool = value;
                CurrentToolChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler CurrentToolChanged;
    }

    public interface IComponentService
    {
        /// <summary>The design item of a designed object; null for any other.</summary>
        DesignItem GetDesignItem(object component);

        /// <summary>A design item, with a new element of the layout, for an object about to be placed.</summary>
        DesignItem RegisterComponentForDesigner(object component);

        void SetDefaultPropertyValues(DesignItem designItem);
    }

    internal class ComponentService : IComponentService
    {
        private readonly DesignContext context;
        private readonly Dictionary<object, DesignItem> items = new Dictionary<object, DesignItem>(ReferenceEqualityComparer.Instance);

        public ComponentService(DesignContext context)
        {
            this.context = context;
        }

        public DesignItem GetDesignItem(object component)
        {
            DesignItem item = null;
            if (component != null)
                items.TryGetValue(component, out item);
            return item;
        }

        public DesignItem RegisterComponentForDesigner(object component)
        {
            return Register(component, CreateElement(component.GetType()));
        }

        /// <summary>No type has default values registered here, so there is nothing to set.</summary>
        public void SetDefaultPropertyValues(DesignItem designItem)
        {
        }

        /// <summary>
        /// A panel without a background gets a transparent one while designed (not written to the
        /// layout), so a click on it reaches it.
        /// </summary>
        internal DesignItem Register(object component, XmlElement element)
        {
            if (component is Panel panel && panel.Background == null)
                panel.Background = Brushes.Transparent;
            DesignItem item = new DesignItem(context, component, element);
            items[component] = item;
            if (component is IXamlObjectOwner owner)
                owner.XamlObject = new XamlObject(element, context.Document, component);
            return item;
        }

        /// <summary>
        /// An element for the type, in the XML namespace its assembly maps it to (one the layout
        /// already declares first) or its clr-namespace, declared on the root when it is new.
        /// </summary>
        private XmlElement CreateElement(Type type)
        {
            XmlDocument document = context.Document.XmlDocument;
            XmlElement root = document.DocumentElement;
            List<string> namespaces = type.Assembly.GetCustomAttributes<XmlnsDefinitionAttribute>()
                .Where(d => d.ClrNamespace == type.Namespace).Select(d => d.XmlNamespace).ToList();
            namespaces.Add("clr-namespace:" + type.Namespace + ";assembly=" + type.Assembly.GetName().Name);
            string ns = namespaces.FirstOrDefault(n => root.GetPrefixOfNamespace(n).Length > 0 || root.GetNamespaceOfPrefix(string.Empty) == n)
                ?? namespaces[0];
            string prefix = root.GetNamespaceOfPrefix(string.Empty) == ns ? string.Empty : root.GetPrefixOfNamespace(ns);
            if (prefix.Length == 0 && root.GetNamespaceOfPrefix(string.Empty) != ns)
            {
                int n = 0;
                do
                    prefix = "d" + n++;
                while (root.GetNamespaceOfPrefix(prefix).Length > 0);
                root.SetAttribute("xmlns:" + prefix, ns);
            }
            return document.CreateElement(prefix, type.Name, ns);
        }
    }

    public class ExtensionManager
    {
        /// <summary>
        /// A header-and-content control (group box, tab item) with no content gets a Grid, a design item
        /// in the layout, to hold what is placed in it; any other item is left as it is.
        /// </summary>
        public void ApplyDefaultInitializers(DesignItem designItem)
        {
            if (!(designItem.Component is HeaderedContentControl control) || control.Content != null)
                return;
            DesignItem grid = designItem.Services.Component.RegisterComponentForDesigner(new Grid());
            control.Content = grid.Component;
            designItem.XmlElement.AppendChild(grid.XmlElement);
        }
    }
}
