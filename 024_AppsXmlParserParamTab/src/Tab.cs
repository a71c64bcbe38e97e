/*
 * One parameter page held as a BaseNode. Init reads the node's categories, then flattens all their
 * items into Collection and a name index. FindBaseNodeByName searches that index along with the
 * dynamic children of indexed items. After loading, OnXmlLoaded, DoIniter and DoFinish walk
 * Collection in ordered passes to run each item's lifecycle steps. InitItemsValueUnit and
 * GetItemsValueUnit call SetParamUnit and GetParamUnit across the items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Dorderix.Xml;
using System.ComponentModel;
using Apps.Interface;
using Apps.XmlParser.ItemInterface;
using VMControls.Interface;
using Apps.Data;

namespace Apps.XmlParser.ParamTab
{
    public class Tab : BaseNode, INotifyPropertyChanged, IName, IDynamicParamSetting, ICanTriggerExecute
    {


        #region 成员
        [XmlMarkAttribute(true)]
        public string Name;
        public ObservableCollection<object> Categorys;
        public string ContentTitle;

        /// <summary>
        /// Kept as an int and cast to TabTypeEnum by TabTypeA, which does not check that the number
        /// is defined.
        /// </summary>
        public int TabType = 0;
        #endregion

        #region notify
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string proName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(proName));
            }
        }
        #endregion

        #region 属性
        public ObservableCollection<object> CategorysA
        {
            get { return this.Categorys; }
            set
            {
                if (this.Categorys != value)
                {
                    this.Categorys = value;
                    OnPropertyChanged("CategorysA");
                }
            }
        }
        public TabTypeEnum TabTypeA
        {
            get { return (TabTypeEnum)this.TabType; }
        }
        public int _paramwidth = 76;

        /// <summary>
        /// Returns 110 when the localized text for the key Language is English, and 76 otherwise.
        /// </summary>
        public int ParamWidth
        {
            get
            {
                if (Localization.AppLocalizationService.GetLang("Language") == "English")
                {
                    return 110;
                }
                else
                {
                    return 76;
                }
            }
        }
        public string ContentTitleA
        {
            get { return this.ContentTitle; }
        }

        /// <summary>
        /// Defaults to 170 and is exposed read-only through CustomParamENWidthA.
        /// </summary>
        public float CustomParamENWidth = 170;
        public float CustomParamENWidthA
        {
            get => CustomParamENWidth;
        }

        public string NameA
        {
            get { return this.Name; }
            set
            {
                this.Name = value;
                OnPropertyChanged("NameA");
            }
        }
        public bool IsSelected { get; set; }
        #endregion

        public override string ToString()
        {
            return Name;
        }

        #region 集合
        /// <summary>
        /// The setter replaces the list only when the reference differs, then raises
        /// PropertyChanged for Collection; InitCollection refills the same list in place.
        /// </summary>
        public ObservableCollection<object> Collection
        {
            get { return _Collection; }
            set
            {
                if (this._Collection != value)
                {
                    this._Collection = value;
                    OnPropertyChanged("Collection");
                }
            }
        }
        /// <summary>
        /// Name index filled by InitCollection: the first item with a given Name keeps the slot,
        /// and later duplicates stay only in Collection.
        /// </summary>
        private Hashtable hashtable = new Hashtable();
        private ObservableCollection<object> _Collection = new ObservableCollection<object>();
        /// <summary>
        /// Returns a fresh ArrayList of the indexed nodes in Hashtable order, which is not
        /// Collection order.
        /// </summary>
        public IList AllNodes()
        {
            return new ArrayList(hashtable.Values);
        }
        #endregion
        /// <summary>
        /// Wraps isVisible, which is true by default, without raising PropertyChanged.
        /// </summary>
        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                isVisible = value;
            }
        }

        /// <summary>
        /// Sets defaultNameSpace to this namespace only while base.Init runs, then restores the
        /// previous value before the collection is built.
        /// </summary>
        public override BaseNode Init(System.Xml.XmlNode node)
        {
            string oldNameSpace = defaultNameSpace;
            defaultNameSpace = "Apps.XmlParser.ParamTab";
            base.Init(node);
            defaultNameSpace = oldNameSpace;
            InitCollection();
            return this;
        }

        /// <summary>
        /// Clears and refills Collection. Each category must be a Category, and every item is
        /// appended in order. A NameValueItem with a non-null Name is indexed only if the name is
        /// new. Sub-children of an ISubChild item are indexed only when that item was newly added;
        /// for example, a second item named X is skipped together with its sub-children.
        /// </summary>
        public void InitCollection()
        {
            Collection.Clear();
            if (Categorys != null)
            {
                hashtable.Clear();
                foreach (Category c in Categorys)
                {
                    if (c.Items != null)
                    {
                        foreach (object o in c.Items)
                        {
                            Collection.Add(o);
                            if (o is NameValueItem && (o as NameValueItem).Name != null)
                            {
                                if (!hashtable.Contains((o as NameValueItem).Name))
                                {
                                    hashtable.Add((o as NameValueItem).Name, o);
                                    if (o is ISubChild)
                                    {
                                        foreach (object o1 in (o as ISubChild).SubChildren)
                                        {
                                            if (o1 is NameValueItem && (o1 as NameValueItem).Name != null && !hashtable.Contains((o1 as NameValueItem).Name))
                                            {
                                                hashtable.Add((o1 as NameValueItem).Name, o1);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 根据名称查找项目
        /// </summary>
        public BaseNode FindBaseNodeByName(string Name)
        {
            // Name must not be null, since Hashtable.Contains rejects a null key; an exact index
            // hit is returned first.
            if (hashtable.Contains(Name))
                return hashtable[Name] as BaseNode;
            else
            {
                // Otherwise scans the dynamic children of each indexed IDynamicChild. For a child
                // that is an ISubChild, only its SubChildren are compared, not the child itself.
                // The first match wins, and null means no match.
                foreach (IDynamicChild ic in hashtable.Values.OfType<IDynamicChild>())
                {
                    IList dyChildren = ic.GetDynamicChild();
                    foreach (NameValueItem dy in dyChildren.OfType<NameValueItem>())
                    {
                        if (dy is ISubChild sub)
                        {
                            foreach (NameValueItem sy in sub.SubChildren.OfType<NameValueItem>())
                            {
                                if (sy.Name == Name)
                                {
                                    return sy;
                                }
                            }
                        }
                        else
                        {
                            if (dy.Name == Name)
                            {
                                return dy;
                            }
                        }
                    }

                }
                return null;
            }
        }
        /// <summary>
        /// 功能模块参数Cate
        /// </summary>
        internal Category FindCategoryByName(string name)
        {
            // SingleOrDefault gives null when no category has the name and throws when two do.
            return CategorysA.OfType<Category>().SingleOrDefault(p => p.NameA == name);
        }

        /// <summary>
        /// Every item runs XmlLoadedTask before any item gets NotifyTrigger. An IROISelecter item
        /// is added to the root's ROISelecters, so it needs the top node to be an AlgorithmTabRoot.
        /// </summary>
        public void OnXmlLoaded()
        {
            AlgorithmTabRoot root = GetTopBaseNode() as AlgorithmTabRoot;
            foreach (var item in _Collection)
            {

                if (item is NameValueItem nv)
                {
                    nv.XmlLoadedTask();

                    if (item is IROISelecter roiSelecter)
                    {
                        root.ROISelecters.Add(roiSelecter);
                    }
                }
            }

            foreach (var item in _Collection)
            {
                if (item is NameValueItem nv)
                {
                    nv.NotifyTrigger();
                }
            }
        }

        /// <summary>
        /// Every element of Collection must be a NameValueItem because of the typed foreach; all
        /// InniterBusiness calls finish before any OnInniterBusinessFinish call.
        /// </summary>
        public void DoIniter()
        {
            if (this.Collection != null)
            {
                foreach (NameValueItem node in this.Collection)
                {
                    node.InniterBusiness();
                }
                foreach (NameValueItem node in this.Collection)
                {
                    node.OnInniterBusinessFinish();
                }
            }
        }
        /// <summary>
        /// Calls OnShownFinish on each item, with the same NameValueItem requirement as DoIniter.
        /// </summary>
        public void DoFinish()
        {
            if (this.Collection != null)
            {
                foreach (NameValueItem node in this.Collection)
                {
                    node.OnShownFinish();
                }
            }
        }

        /// <summary>
        /// 数据传给控件
        /// </summary>
        public bool InitItemsValueUnit()
        {
            // Holds the Tab's lock for the whole pass. Only items with NeedInit call SetParamUnit,
            // and the first -1 returns false at once, leaving later items untouched.
            lock (this)
            {
                foreach (BaseNode node in this._Collection)
                {
                    NameValueItem item = node as NameValueItem;
                    if (item != null)
                    {
                        if (item.NeedInit)
                        {
                            if (item.SetParamUnit() == -1)
                            {
                                return false;
                            }                          
                        }
                    }
                }
                return true;
            }
        }
        //总体上和InitItemsValueUnit实现相反的操作
        public bool GetItemsValueUnit()
        {
            // Calls GetParamUnit on every NameValueItem and returns true in all cases.
            // RadioSelecter items also run GetUserData, and unlike InitItemsValueUnit no lock is
            // taken.
            foreach (BaseNode node in this._Collection)
            {
                NameValueItem item = node as NameValueItem;
                if (item != null)
                {
                    if (item.GetParamUnit() == -1)
                    {
                    }      
                    if (item is RadioSelecter)
                    {
                        item.GetUserData();
                    }
                }
            }
            return true;
        }

        internal bool VisibleChanged()
        {
            return true;
        }

        void IDynamicParamSetting.SetParamTriggerRun()
        {
            // Forwards only to categories named Tab_Run Params or Tab_ROI Area that implement
            // IDynamicParamSetting; Categorys must be non-null.
            var rootAndRunParams = Categorys.OfType<IName>().Where(x => x.Name == "Tab_Run Params" || x.Name == "Tab_ROI Area");
            if (rootAndRunParams == null)
            {
                return;
            }
            var objects = rootAndRunParams.OfType<IDynamicParamSetting>();
            if (objects == null)
            {
                return;
            }
            objects.ToList()?.ForEach(x => x.SetParamTriggerRun());
        }
        bool isVisible = true;

        /// <summary>
        /// The explicit IName.Name reads the Name field and ignores writes; NameA is the property
        /// that renames and notifies.
        /// </summary>
        string IName.Name { get => this.Name; set { } }

        public bool CanTriggerExecute { get; set; }
    }


}
