// Stand-in for the design items of the WPF designer (ICSharpCode.WpfDesign, not served): each
// designed object with its element in the layout XML; its properties set the object and write the
// element's attributes, its collections add and remove objects and elements together.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using System.Xml;

namespace ICSharpCode.WpfDesign
{
    /// <summary>A designed object.</summary>
    public class DesignItem
    {
        internal DesignItem(DesignContext context, object component, XmlElement xmlElement)
        {
            Context = context;
            Component = component;
            XmlElement = xmlElement;
            Properties = new DesignItemPropertyCollection(this);
        }

        public object Component { get; }

        public System.Type ComponentType
        {
            get { return Component.GetType(); }
        }

        /// <summary>The object as shown: the component itself.</summary>
        public UIElement View
        {
            get { return Component as UIElement; }
        }

        public DesignContext Context { get; }

        public ServiceContainer Services
        {
            get { return Context.Services; }
        }

        public DesignItemPropertyCollection Properties { get; }

        /// <summary>The property the type's [ContentProperty] names (children, items, content); null without one.</summary>
        public DesignItemProperty ContentProperty
        {
            get
            {
                string name = ComponentType.GetCustomAttribute<ContentPropertyAttribute>(true)?.Name;
                return name == null ? null : Properties.GetProperty(name);
            }
        }

        internal XmlElement XmlElement { get; }
    }

    public class DesignItemPropertyCollection
    {
        private readonly DesignItem designItem;
        private readonly Dictionary<string, DesignItemProperty> properties = new Dictionary<string, DesignItemProperty>();

        internal DesignItemPropertyCollection(DesignItem designItem)
        {
            this.designItem = designItem;
        }

        /// <summary>The property of that name; null when the type has none.</summary>
        public DesignItemProperty GetProperty(string name)
        {
            DesignItemProperty property;
            if (!properties.TryGetValue(name, out property))
            {
                PropertyDescriptor descriptor = TypeDescriptor.GetProperties(designItem.ComponentType)[name];
                if (descriptor == null)
                    return null;
                properties[name] = property = new DesignItemProperty(designItem, descriptor);
            }
            return property;
        }
    }

    /// <summary>A property of a designed object: its value on the object and its text in the layout.</summary>
    public class DesignItemProperty
    {
        private readonly PropertyDescriptor descriptor;
        private DesignItemCollection collectionElements;

        internal DesignItemProperty(DesignItem designItem, PropertyDescriptor descriptor)
        {
            DesignItem = designItem;
            this.descriptor = descriptor;
        }

        public string Name
        {
            get { return descriptor.Name; }
        }

        public DesignItem DesignItem { get; }

        public object ValueOnInstance
        {
            get { return descriptor.GetValue(DesignItem.Component); }
        }

        public object ValueOnInstanceOrView
        {
            get { return ValueOnInstance; }
        }

        /// <summary>The value when the layout sets it, else null.</summary>
        public object Value
        {
            get { return TextValue == null ? null : ValueOnInstance; }
        }

        /// <summary>The attribute text in the layout; null when the layout does not set it.</summary>
        public string TextValue
        {
            get { return DesignItem.XmlElement.HasAttribute(Name) ? DesignItem.XmlElement.GetAttribute(Name) : null; }
        }

        /// <summary>The designed objects of a collection property (Children, Items).</summary>
        public IList<DesignItem> CollectionElements
        {
            get { return collectionElements ?? (collectionElements = new DesignItemCollection(this)); }
        }

        /// <summary>
        /// Sets the value on the object, then writes what the object holds to the layout, so a value
        /// the object's setter refuses is not saved.
        /// </summary>
        public void SetValue(object value)
        {
            descriptor.SetValue(DesignItem.Component, value);
            CreatePropertyValue(ValueOnInstance);
        }

        /// <summary>
        /// Writes value as the attribute's text; null removes the attribute. A value with no text
        /// form is left out (a control keeping such a value writes its own attribute).
        /// </summary>
        public void CreatePropertyValue(object value)
        {
            if (value == null)
            {
                DesignItem.XmlElement.RemoveAttribute(Name);
                return;
            }
            TypeConverter converter = TypeDescriptor.GetConverter(value);
            if (converter.CanConvertTo(typeof(string)) && converter.CanConvertFrom(typeof(string)))
                DesignItem.XmlElement.SetAttribute(Name, converter.ConvertToInvariantString(value));
        }
    }

    /// <summary>Adds and removes the objects of a collection property and their elements in the layout together.</summary>
    internal sealed class DesignItemCollection : Collection<DesignItem>
    {
        private readonly DesignItemProperty property;

        internal DesignItemCollection(DesignItemProperty property)
            : base(((IEnumerable)property.ValueOnInstance).Cast<object>()
                .Select(property.DesignItem.Services.Component.GetDesignItem).Where(item => item != null).ToList())
        {
            this.property = property;
        }

        private IList Instances
        {
            get { return (IList)property.ValueOnInstance; }
        }

        /// <summary>The property element (&lt;Type.Name&gt;) when the layout has one, else the owner's element (content).</summary>
        private XmlElement Container
        {
            get
            {
                XmlElement owner = property.DesignItem.XmlElement;
                return owner.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName.EndsWith("." + property.Name)) ?? owner;
            }
        }

        protected override void InsertItem(int index, DesignItem item)
        {
            Instances.Insert(index, item.Component);
            XmlElement container = Container;
            XmlElement next = index < Count ? this[index].XmlElement : null;
            if (next != null && next.ParentNode == container)
                container.InsertBefore(item.XmlElement, next);
            else
                container.AppendChild(item.XmlElement);
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            DesignItem item = this[index];
            Instances.Remove(item.Component);
            item.XmlElement.ParentNode?.RemoveChild(item.XmlElement);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            while (Count > 0)
                RemoveItem(Count - 1);
        }
    }
}
