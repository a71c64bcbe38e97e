using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reflection;
using System.Xml;
using Dorderix.Util;

namespace Dorderix.Xml
{
    /// <summary>
    /// A node of an object tree read from XML by reflection. Init fills the public instance
    /// fields of the node from its element: a field marked [XmlMark(true)] from the attribute of
    /// its name, any other field from the child element of its name. A list field gets one node
    /// per child element of that element, and a field of another type gets the node its one
    /// child element names. Element names are type names looked up in defaultNameSpace; elements
    /// that match no field or no type are skipped. Example:
    /// &lt;Tab Name="Basic"&gt;&lt;Categorys&gt;&lt;Category Name="Light"/&gt;&lt;/Categorys&gt;&lt;/Tab&gt;
    /// fills Name and puts one Category, whose parent is the tab, in the Categorys list.
    /// </summary>
    public class BaseNode : IParentNode, ICloneable
    {
        /// <summary>
        /// The namespace element names are looked up in. Shared by all nodes: roots set it
        /// around their own Init and put the old value back.
        /// </summary>
        public static string defaultNameSpace = "";

        /// <summary>The file the parameterless loadXml reads.</summary>
        protected string defaultFileName;

        private static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        /// <summary>The node or object this node hangs under.</summary>
        protected object parentNode;
        private XmlNode sourceNode;
        private string sourceNameSpace;

        public virtual BaseNode Init(XmlNode node)
        {
            sourceNode = node;
            sourceNameSpace = defaultNameSpace;
            foreach (FieldInfo field in GetMappedFields(GetType()))
            {
                XmlMarkAttribute mark = field.GetCustomAttribute<XmlMarkAttribute>();
                if (mark != null && mark.IsAttribute)
                {
                    XmlAttribute attribute = node.Attributes?[field.Name];
                    if (attribute != null)
                        field.SetValue(this, ConvertText(attribute.Value, field.FieldType));
                    continue;
                }
                XmlElement element = node[field.Name];
                if (element != null)
                    field.SetValue(this, ReadField(element, field.FieldType, field.GetValue(this)));
            }
            return this;
        }

        private object ReadField(XmlElement element, Type fieldType, object current)
        {
            if (IsSimple(fieldType))
                return ConvertText(element.InnerText, fieldType);
            if (typeof(IList).IsAssignableFrom(fieldType) && !fieldType.IsArray)
            {
                IList list = current as IList;
                if (list == null)
                    list = fieldType.IsInterface ? new ObservableCollection<object>() : (IList)Activator.CreateInstance(fieldType);
                foreach (XmlElement child in ChildElements(element))
                {
                    BaseNode item = CreateChild(child);
                    if (item == null || !CanHold(list, item))
                        continue;
                    list.Add(item);
                    item.AfterAddedToArray(list);
                }
                return list;
            }
            foreach (XmlElement child in ChildElements(element))
            {
                BaseNode item = CreateChild(child);
                if (item != null && fieldType.IsInstanceOfType(item))
                    return item;
            }
            if (typeof(BaseNode).IsAssignableFrom(fieldType) && !fieldType.IsAbstract)
            {
                BaseNode item = (BaseNode)Activator.CreateInstance(fieldType, true);
                item.parentNode = this;
                return item.Init(element);
            }
            if (fieldType == typeof(object) && element.FirstChild is XmlText)
                return element.InnerText;
            return current;
        }

        private static IEnumerable<XmlElement> ChildElements(XmlElement element)
        {
            foreach (XmlNode child in element.ChildNodes)
            {
                if (child is XmlElement)
                    yield return (XmlElement)child;
            }
        }

        private static bool CanHold(IList list, BaseNode item)
        {
            Type listType = list.GetType();
            if (!listType.IsGenericType)
                return true;
            return listType.GetGenericArguments()[0].IsInstanceOfType(item);
        }

        /// <summary>Makes the node an element names, or null for a name that is no node type.</summary>
        private BaseNode CreateChild(XmlElement element)
        {
            Type type = FindType(element.LocalName);
            if (type == null)
                return null;
            BaseNode child = (BaseNode)Activator.CreateInstance(type, true);
            child.parentNode = this;
            return child.Init(element);
        }

        private Type FindType(string name)
        {
            string fullName = string.IsNullOrEmpty(defaultNameSpace) ? name : defaultNameSpace + "." + name;
            lock (typeCache)
            {
                Type found;
                if (typeCache.TryGetValue(fullName, out found))
                    return found;
                found = GetType().Assembly.GetType(fullName);
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (found != null)
                        break;
                    found = assembly.GetType(fullName);
                }
                if (found == null || !typeof(BaseNode).IsAssignableFrom(found) || found.IsAbstract)
                    return null;
                typeCache[fullName] = found;
                return found;
            }
        }

        private static IEnumerable<FieldInfo> GetMappedFields(Type type)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!field.IsInitOnly && !field.IsDefined(typeof(XmlIgnoreAttribute), true))
                    yield return field;
            }
        }

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime);
        }

        private static object ConvertText(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type == typeof(object))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text.Trim(), true);
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Byte: return StringUtil.ParseByte(text);
                case TypeCode.Int16: return StringUtil.ParseShort(text);
                case TypeCode.UInt16: return StringUtil.ParseUShort(text);
                case TypeCode.Int32: return StringUtil.ParseInt(text);
                case TypeCode.UInt32: return StringUtil.ParseUInt(text);
                case TypeCode.Int64: return StringUtil.ParseLong(text);
                case TypeCode.UInt64: return StringUtil.ParseULong(text);
            }
            return Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads the file into this node. The flag is the one callers pass for their files; the
        /// file is read as plain XML either way.
        /// </summary>
        public void loadXml(string path, bool flag)
        {
            XmlDocument document = new XmlDocument();
            document.Load(path);
            Init(document.DocumentElement);
        }

        public void loadXml(byte[] data, bool flag)
        {
            XmlDocument document = new XmlDocument();
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(data))
            {
                document.Load(stream);
            }
            Init(document.DocumentElement);
        }

        public void loadXml()
        {
            loadXml(defaultFileName, false);
        }

        /// <summary>Called on a node just after Init added it to a list field.</summary>
        public virtual void AfterAddedToArray(IList list)
        {
        }

        /// <summary>Called on a node before its values are stored.</summary>
        protected virtual void BeforSaveBaseNode()
        {
        }

        public void SetParentNode(object parent)
        {
            parentNode = parent;
        }

        public object GetParentNode()
        {
            return parentNode;
        }

        /// <summary>The ancestor the given number of levels up: 1 is the parent.</summary>
        public object GetParentNode(uint level)
        {
            object node = this;
            for (uint i = 0; i < level && node != null; i++)
                node = (node as BaseNode)?.parentNode;
            return node;
        }

        /// <summary>The nearest ancestor of type T, or null.</summary>
        public T GetParentNode<T>() where T : class
        {
            for (object node = parentNode; node != null; node = (node as BaseNode)?.parentNode)
            {
                if (node is T)
                    return (T)node;
            }
            return null;
        }

        /// <summary>The topmost node above this one, or this node when it has no parent node.</summary>
        public BaseNode GetTopBaseNode()
        {
            BaseNode node = this;
            while (node.parentNode is BaseNode)
                node = (BaseNode)node.parentNode;
            return node;
        }

        /// <summary>
        /// A new node read again from the element this one was read from, under the same parent;
        /// a node not read from XML is copied field by field.
        /// </summary>
        public object Clone()
        {
            if (sourceNode == null)
                return MemberwiseClone();
            return CloneAsBase(GetType());
        }

        /// <summary>
        /// A node of the given type (this node's type or one of its bases) read again from the
        /// element this one was read from, under the same parent; a node not read from XML gives
        /// its public fields to the copy.
        /// </summary>
        public object CloneAsBase(Type type)
        {
            BaseNode copy = (BaseNode)Activator.CreateInstance(type, true);
            copy.parentNode = parentNode;
            if (sourceNode == null)
            {
                foreach (FieldInfo field in GetMappedFields(type))
                    field.SetValue(copy, field.GetValue(this));
                return copy;
            }
            string nameSpace = defaultNameSpace;
            defaultNameSpace = sourceNameSpace;
            try
            {
                copy.Init(sourceNode);
            }
            finally
            {
                defaultNameSpace = nameSpace;
            }
            return copy;
        }

        public T Clone<T>() where T : BaseNode
        {
            return Clone() as T;
        }
    }
}
