// Stand-in for the XamlDom of the WPF designer (ICSharpCode.WpfDesign.XamlDom, not served): the
// layout's XML document and, per designed object, its element, which controls write to directly.
using System;
using System.Xml;

namespace ICSharpCode.WpfDesign.XamlDom
{
    /// <summary>The layout being designed, as XML, and the design services for its objects.</summary>
    public class XamlDocument
    {
        public XamlDocument(XmlDocument xmlDocument, IServiceProvider serviceProvider)
        {
            XmlDocument = xmlDocument;
            ServiceProvider = serviceProvider;
        }

        public XmlDocument XmlDocument { get; }

        public IServiceProvider ServiceProvider { get; }
    }

    /// <summary>A designed object: its element in the layout and the instance built from it.</summary>
    public class XamlObject
    {
        public XamlObject(XmlElement xmlElement, XamlDocument ownerDocument, object instance)
        {
            XmlElement = xmlElement;
            OwnerDocument = ownerDocument;
            Instance = instance;
        }

        /// <summary>Attributes set here are saved with the layout.</summary>
        public XmlElement XmlElement { get; }

        public XamlDocument OwnerDocument { get; }

        public object Instance { get; }
    }

    /// <summary>A control that keeps its XamlObject; the designer hands it over when it loads or places the control.</summary>
    public interface IXamlObjectOwner
    {
        XamlObject XamlObject { get; set; }
    }

    /// <summary>A property set that a control refused, so the property grid tells the user.</summary>
    public class PropertyTransValidateEventArgs : EventArgs
    {
        public PropertyTransValidateEventArgs(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; }
    }

    public static class XamlPropertyValidationFunc
    {
        public static event EventHandler<PropertyTransValidateEventArgs> PropertyTransValidate;

        /// <summary>Called by a control whose property setter refuses a value.</summary>
        public static void OnPropertyTransValidate(object sender, PropertyTransValidateEventArgs e)
        {
            PropertyTransValidate?.Invoke(sender, e);
        }
    }
}
