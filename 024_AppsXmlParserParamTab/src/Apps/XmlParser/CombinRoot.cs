using System.Collections.ObjectModel;
using System.Xml;
using Dorderix.Xml;
using GateWay.Localization;

namespace Apps.XmlParser
{
    /// <summary>
    /// The combinations a dynamic IO of a composite type is built from, read once from
    /// Module(sp)\Combination.xml in the program folder; without that file the list is empty.
    /// </summary>
    public class CombinRoot : BaseNode
    {
        public ObservableCollection<object> Items = new ObservableCollection<object>();

        private static readonly object syncObj = new object();
        private static CombinRoot instance;

        public static CombinRoot GetInstance()
        {
            lock (syncObj)
            {
                if (instance == null)
                {
                    instance = new CombinRoot();
                    try
                    {
                        instance.loadXml(CurrentPathHelper.Instance.GetCurrentPath() + "\\Module(sp)\\Combination.xml", false);
                    }
                    catch
                    {
                    }
                }
                return instance;
            }
        }

        public override BaseNode Init(XmlNode node)
        {
            string oldNameSpace = defaultNameSpace;
            defaultNameSpace = "Apps.XmlParser";
            base.Init(node);
            defaultNameSpace = oldNameSpace;
            return this;
        }
    }
}
