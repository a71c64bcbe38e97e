/*
 * Root of a tab and parameter tree read from XML, loaded from a file path or a byte array through
 * BaseNode. Init parses the nodes under this namespace, raises XmlLoaded and then lets every Tab
 * run OnXmlLoaded. A static instance holds the root most recently built by GetInstance(path). The
 * other members pass work to each Tab in order: value-unit setup, initialisation, finishing,
 * enabling, and finding or setting parameters by name. Owner is an object assigned by the host,
 * and each assignment raises Owner_Set.
 */
using System;
using System.Linq;

using System.ComponentModel;
using Dorderix.Xml;
using System.Collections.ObjectModel;
using Apps.Interface;
using System.Xml;

namespace GateWay.XmlParser.ParamTab
{
    public class AlgorithmTabRoot : BaseNode, INotifyPropertyChanged, IOwner, IRoot, IItemsRoot
    {
        /// <summary>
        /// Serialises creation in GetInstance(path). GetInstance() reads the field without this
        /// lock.
        /// </summary>
        private static object syncObj = new object();
        public static AlgorithmTabRoot instance = null;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string proName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(proName));
            }
        }

        private object _owner;

        /// <summary>
        /// Returns null until GetInstance(path) has run once.
        /// </summary>
        public static AlgorithmTabRoot GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Every call builds a new root from the file and replaces the shared instance.
        /// </summary>
        public static AlgorithmTabRoot GetInstance(string path)
        {
            lock (syncObj)
            {
                instance = new AlgorithmTabRoot(path);
            }

            return instance;
        }

        public ObservableCollection<object> Tabs;

        public override BaseNode Init(XmlNode node)
        {
            #region   dll名称
            // base.Init runs with defaultNameSpace set to this namespace, and the earlier value is
            // put back afterwards.
            string tempstring = defaultNameSpace;
            defaultNameSpace = "GateWay.XmlParser.ParamTab";
            base.Init(node);
            defaultNameSpace = tempstring;
            #endregion
            // Handlers of XmlLoaded run before the tabs get OnXmlLoaded.
            if (XmlLoaded != null)
            {
                XmlLoaded(this, new EventArgs());
            }
            SetParentNode(null);
            OnXmlLoaded();
            return this;
        }
        public void Load(byte[] fileData)
        {
            base.loadXml(fileData, true);
        }
        public AlgorithmTabRoot()
        {
        }

        private AlgorithmTabRoot(string path) : this()
        {
            try
            {
                //获取xml文件中的根节点 
                base.loadXml(path,true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public event EventHandler Owner_Set;
        public event EventHandler XmlLoaded;

        /// <summary>
        /// Owner_Set is raised on every assignment, even when the same object is assigned again.
        /// </summary>
        public object Owner
        {
            get { return _owner; }
            set
            {
                _owner = value;
                if (Owner_Set != null) Owner_Set(this, new EventArgs());
            }
        }

        public ObservableCollection<object> TabsA
        {
            get { return Tabs; }
            set
            {
                if (Tabs != value)
                {
                    Tabs = value;
                    OnPropertyChanged("TabsA");
                }
            }
        }

        private ObservableCollection<object> VisibleTabs;

        public ObservableCollection<object> VisibleTabsA
        {
            // Filled once, on first read, from the tabs whose IsVisible is true, and then cached.
            // Later changes to Tabs or IsVisible are not seen until the setter assigns a
            // collection, and assigning null makes the next read rebuild it. If Tabs is null on
            // the first read, an empty collection is cached. Each element of Tabs is cast to Tab.
            get
            {
                if (VisibleTabs == null)
                {
                    VisibleTabs = new ObservableCollection<object>();
                    if (Tabs == null)
                        return VisibleTabs;
                    foreach (Tab tab in Tabs)
                    {
                        if (tab.IsVisible)
                            VisibleTabs.Add(tab);
                    }
                }
                return VisibleTabs;
            }
            set
            {
                VisibleTabs = value;
                OnPropertyChanged("VisibleTabsA");
            }
        }

        public ObservableCollection<object> BottomExcuteButtons;

        public ObservableCollection<object> BottomExcuteButtonsA
        {
            get { return BottomExcuteButtons; }
            set
            {
                if (BottomExcuteButtons != value)
                {
                    BottomExcuteButtons = value;
                    OnPropertyChanged("BottomExcuteButtonsA");
                }
            }
        }

        public bool IsContainDisplayItem
        {
            get
            {
                // True as soon as any tab reports IsContainDisplayItem.
                return TabsA != null && TabsA.OfType<Tab>().FirstOrDefault(p => p.IsContainDisplayItem)!=null;
            }
        }

        public bool IsOnInit { get; set; }

        /// <summary>
        /// IsOnInit is true only while the tabs handle OnXmlLoaded.
        /// </summary>
        public void OnXmlLoaded()
        {
            IsOnInit = true;
            if (Tabs != null)
            {
                foreach (Tab tab in Tabs)
                {
                    tab.OnXmlLoaded();
                }
            }
            IsOnInit = false;
        }

        /// <summary>
        /// Window and tab layout settings with fixed defaults.
        /// </summary>
        public bool CustomMaxButtonVisibility = false;

        public bool CustomMinButtonVisibility = false;

        public bool CustomShowInTaskbar = false;

        public float CustomTabWidth = 420f;

        public float CustomTabHeight = 650f;

        public float CustomTabCHWidth = 380f;

        public float CustomTabENWidth = 460f;

        public bool IsFullScreen = true;

        /// <summary>
        /// Stops at the first tab that returns false, so later tabs are not processed. A null Tabs
        /// counts as success.
        /// </summary>
        public bool InitItemsValueUnit()
        {
            if (Tabs != null)
            {
                foreach (Tab tab in Tabs)
                {
                    if (!tab.InitItemsValueUnit())
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Unlike InitItemsValueUnit, this needs Tabs to be non-null. Like it, the loop stops at
        /// the first failure.
        /// </summary>
        public bool GetItemsValueUnit()
        {
            foreach (Tab tab in Tabs)
            {
                if (!tab.GetItemsValueUnit())
                    return false;
            }
            return true;
        }

        public void DoIniter()
        {
            if (Tabs != null)
            {
                foreach (Tab tab in Tabs)
                {
                    tab.DoIniter();
                }
            }
        }

        public void DoFinish()
        {
            if (Tabs != null)
            {
                foreach (Tab tab in Tabs)
                {
                    tab.DoFinish();
                }
            }
        }

        /// <summary>
        /// Searches the tabs in order and returns the first match, or null.
        /// </summary>
        public BaseNode FindBaseNodeByName(string Name)
        {
            if (Tabs != null)
            {
                foreach (Tab tab in Tabs)
                {
                    BaseNode b = tab.FindBaseNodeByName(Name);
                    if (b != null)
                    {
                        return b;
                    }
                } 
            }
           
            return null;
        }

        /// <summary>
        /// Only items whose SupportChangeEnableA is true are changed; the rest keep their enable
        /// state.
        /// </summary>
        public void SetParamEnable(bool value)
        {
            if (Tabs != null)
            {
                foreach (Tab tab in Tabs)
                {
                    var list = tab.Collection.Where(x => (x as NameValueItem).SupportChangeEnableA)?.ToList();
                    list?.ForEach(p => (p as NameValueItem).EnableA = value);
                }
            }
        }

        /// <summary>
        /// Does nothing when the name is not found or the node is not a NameValueItem. Otherwise
        /// the value is stored first and then passed on through SetParamUnit.
        /// </summary>
        public void SetParamByName(string Name, string Value)
        {
            var nameValueItem = FindBaseNodeByName(Name) as NameValueItem;
            if (nameValueItem != null)
            {
                nameValueItem.Value = Value;
                nameValueItem.SetParamUnit();
            }           
        }

        /// <summary>
        /// Returns null when the name is not found or the node is not a NameValueItem.
        /// </summary>
        public string GetParamByName(string Name)
        {
            var nameValueItem = FindBaseNodeByName(Name) as NameValueItem;
            if (nameValueItem != null)
            {
                return nameValueItem.Value;
            }
            return null;
        }
        #region IItemsRoot

        object IItemsRoot.GetItemByName(string name)
        {
            return FindBaseNodeByName(name);
        }
        #endregion
    }
}
