/*
 * Root node loaded from Module(sp)\ShapePropertyConfig.xml under the current path. GetInstance
 * builds and loads a new root under a lock on every call and overwrites the static instance. Init
 * switches defaultNameSpace to this namespace only while base.Init runs.
 */
using System;
using Dorderix.Xml;
using GateWay.Localization;
using System.Xml;
using VM.Core;
using System.Collections.ObjectModel;

namespace Apps.XmlParser.ParamTab
{
    public class ShapePropertyConfigRoot : BaseNode
    {
        public ObservableCollection<object> Items = new ObservableCollection<object>();

        static object syncObj = new object();
        public static ShapePropertyConfigRoot instance = null;
        public static ShapePropertyConfigRoot GetInstance()
        {
            lock (syncObj)
            {
                // A new object is created on every call, so callers holding an earlier instance do
                // not see the reload.
                instance = new ShapePropertyConfigRoot();
                instance.loadXml(CurrentPathHelper.Instance.GetCurrentPath() + "\\Module(sp)\\ShapePropertyConfig.xml", false);
            }
            return instance;
        }

        public override BaseNode Init(XmlNode node)
        {
            String oldNameSpace = defaultNameSpace;
            defaultNameSpace = "Apps.XmlParser.ParamTab";
            base.Init(node);
            defaultNameSpace = oldNameSpace;
            return this;
        }
    }
}
