// Stand-in for the property grid types of the WPF designer's core (ICSharpCode.WpfDesign.PropertyGrid,
// not served): the editor attribute and the node an editor control gets as its DataContext.
using System;
using System.ComponentModel;

namespace ICSharpCode.WpfDesign.PropertyGrid
{
    /// <summary>Marks an editor control as the editor of properties of a type.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TypeEditorAttribute : Attribute
    {
        public TypeEditorAttribute(Type supportedPropertyType)
        {
            SupportedPropertyType = supportedPropertyType;
        }

        public Type SupportedPropertyType { get; }
    }

    /// <summary>One row of the property grid: a property of the selected design item.</summary>
    public class PropertyNode : INotifyPropertyChanged
    {
        public PropertyNode(PropertyDescriptor descriptor, DesignItemProperty firstProperty)
        {
            Descriptor = descriptor;
            FirstProperty = firstProperty;
        }

        /// <summary>The property as the object describes itself to the grid (name, converter, editor).</summary>
        public PropertyDescriptor Descriptor { get; }

        public DesignItemProperty FirstProperty { get; }

        public object Value
        {
            get { return Descriptor.GetValue(FirstProperty.DesignItem.Component); }
            set
            {
                FirstProperty.SetValue(value);
                Reload();
            }
        }

        /// <summary>Value as text through the property's converter; text that does not convert leaves the value as it was.</summary>
        public string ValueText
        {
            get { return Descriptor.Converter.ConvertToString(Value); }
            set
            {
                object converted;
                try
                {
                    converted = Descriptor.Converter.ConvertFromString(value);
                }
                catch (Exception)
                {
                    Reload();
                    return;
                }
                Value = converted;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Reads the value again (the object may have changed it).</summary>
        public void Reload()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }
    }
}
