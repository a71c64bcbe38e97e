using System.Collections.ObjectModel;
using Dorderix.Xml;

namespace Apps.XmlParser
{
    /// <summary>
    /// The items of a category, with the category they hang under (the parent of every item,
    /// dynamic objects added later included).
    /// </summary>
    public class ObjectCollection : ObservableCollection<object>
    {
        public ObjectCollection(BaseNode parent)
        {
            Parent = parent;
        }

        public BaseNode Parent { get; }
    }
}
