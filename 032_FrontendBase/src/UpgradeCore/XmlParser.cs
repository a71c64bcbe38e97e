using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace Frontend.Base.UpgradeCore
{
    /// <summary>
    /// Upgrades a layout kept in an older designer format to WPF XAML. No file here tells that older
    /// format, so a layout whose root is WPF XAML is current and any other is reported as unknown;
    /// the designer then offers to reset the layout.
    /// </summary>
    public class XmlParser
    {
        private const string PresentationNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        /// <summary>
        /// True when the layout's root is not WPF XAML (it neither is in nor declares the WPF
        /// namespace), or is no XML at all. The stream is left where it was.
        /// </summary>
        public bool Obsolete(Stream stream)
        {
            if (stream == null)
                return false;
            long position = stream.Position;
            try
            {
                using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { CloseInput = false }))
                {
                    reader.MoveToContent();
                    if (reader.NamespaceURI == PresentationNamespace)
                        return false;
                    while (reader.MoveToNextAttribute())
                    {
                        if (reader.NamespaceURI == XNamespace.Xmlns.NamespaceName && reader.Value == PresentationNamespace)
                            return false;
                    }
                    return true;
                }
            }
            catch (XmlException)
            {
                return true;
            }
            finally
            {
                stream.Position = position;
            }
        }

        /// <summary>The layout as WPF XAML; null, with the reason in error, as no older format is known.</summary>
        public XDocument UpgradeToXAML(Stream stream, out string error)
        {
            error = "Unknown layout format: the layout is not WPF XAML and no upgrade for it is known.";
            return null;
        }
    }
}
