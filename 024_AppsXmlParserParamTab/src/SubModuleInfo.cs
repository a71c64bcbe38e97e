using Dorderix.Xml;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// Template of a sub-module a list adds several times (AddList_MultiSubModel.AddItemTemplates):
    /// its display parameters and its parameter tabs, read from XML. Each added copy is a clone that
    /// gets an index and a hash code, which make its IO and parameter names unique.
    /// </summary>
    public class SubModuleInfo : BaseNode
    {
        [XmlMark(true)]
        public string Name;
        public ParamRoot ModuleParamRoot;
        public SubAlgorithmTabRoot AlgorithmRoot;

        public bool IsHasIndex { get; set; }

        public string IndexA { get; set; }

        public string HashCode { get; set; }
    }
}
