using System.Collections.ObjectModel;
using Dorderix.Xml;

namespace Apps.XmlParser
{
    /// <summary>
    /// A group of filters (and nested combinations) that becomes one IO with children; Style is
    /// the type name of that IO.
    /// </summary>
    public class Combination : FilterBase
    {
        [XmlMark(true)]
        public string Style;
        public ObservableCollection<object> Filters = new ObservableCollection<object>();
    }
}
