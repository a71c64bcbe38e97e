// Stand-in for the AvalonEdit text editor's highlighting (not served): an .xshd file is read for
// its name and keywords; the TextBox-based editor keeps the definition but draws no
// colours.
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    /// <summary>A loaded highlighting: its name and the words it marks as keywords.</summary>
    public interface IHighlightingDefinition
    {
        string Name { get; }
        IReadOnlyCollection<string> Keywords { get; }
    }

    /// <summary>The definitions an .xshd file may name; the plain files here name none.</summary>
    public class HighlightingManager
    {
        public static HighlightingManager Instance { get; } = new HighlightingManager();
    }
}

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    /// <summary>An .xshd file as read: the root's name and every Word element.</summary>
    public class XshdSyntaxDefinition
    {
        public string Name { get; set; }
        public List<string> Keywords { get; } = new List<string>();
    }

    public static class HighlightingLoader
    {
        public static XshdSyntaxDefinition LoadXshd(XmlReader reader)
        {
            XElement root = XElement.Load(reader);
            XshdSyntaxDefinition definition = new XshdSyntaxDefinition { Name = (string)root.Attribute("name") };
            definition.Keywords.AddRange(root.Descendants().Where(e => e.Name.LocalName == "Word").Select(e => e.Value.Trim()));
            return definition;
        }

        public static IHighlightingDefinition Load(XshdSyntaxDefinition syntaxDefinition, HighlightingManager resolver)
        {
            return new HighlightingDefinition(syntaxDefinition.Name, new HashSet<string>(syntaxDefinition.Keywords));
        }

        private class HighlightingDefinition : IHighlightingDefinition
        {
            public HighlightingDefinition(string name, IReadOnlyCollection<string> keywords)
            {
                Name = name;
                Keywords = keywords;
            }

            public string Name { get; }
            public IReadOnlyCollection<string> Keywords { get; }
        }
    }
}
