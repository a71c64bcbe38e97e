/*
 * One page of parameter items grouped into categories. InitCollection, run from Init, flattens
 * every category's items into Collection and builds a name index over named items and their
 * sub-children, which FindBaseNodeByName serves to triggers. The lifecycle methods walk Collection
 * in passes: OnXmlLoaded runs each item's load task before any trigger notification, and DoIniter
 * runs every InniterBusiness before any OnInniterBusinessFinish. InitItemsValueUnit and
 * GetItemsValueUnit write or read item values until the first failure.
 */
using Dorderix.Xml;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using VeldeDor.Controls;
using System.Linq;
using System.Xml;
using Apps.Localization;

namespace GateWay.XmlParser.ParamTab
{
    public class Tab : BaseNode, INotifyPropertyChanged, IName
    {
        [XmlMark(true)]
        public string Name;
        /// <summary>
        /// Source of Collection; its setter does not rebuild, so Collection and the name index
        /// follow only after another InitCollection call.
        /// </summary>
        public ObservableCollection<object> Categorys;
        public string ContentTitle;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string proName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(proName));
            }
        }

        public ObservableCollection<object> CategorysA
        {
            get { return Categorys; }
            set
            {
                if (Categorys != value)
                {
                    Categorys = value;
                    OnPropertyChanged("CategorysA");
                }
            }
        }
        public TabTypeEnum TabTypeA
        {
            get { return (TabTypeEnum)TabType; }
        }
        //内容参数宽度，根据语言的不同进行修改，中英文不同
        public int ParamWidth
        {
            // Gives 110 when the "Language" lookup reports "English", and 76 for any other answer.
            get
            {
                if (AppLocalizationService.GetLang("Language") == "English")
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
            get { return ContentTitle; }
        }
        public string NameA
        {
            get { return Name; }
            set { Name = value; OnPropertyChanged("NameA"); }
        }

        public bool IsSelected { get; set; }

        public override string ToString()
        {
            return Name;
        }

        #region Node List
        /// <summary>
        /// Maps item Name to item; the first item with a given name wins, while Collection keeps
        /// every item.
        /// </summary>
        private Hashtable hashtable = new Hashtable();
        public ObservableCollection<object> Collection
        {
            get { return _Collection; }
            set
            {
                if (_Collection != value)
                {
                    _Collection = value;
                    OnPropertyChanged("Collection");
                }
            }
        }
        /// <summary>
        /// Returns a copy in Hashtable order, which is not the page order.
        /// </summary>
        public IList AllNodes()
        {
            return new System.Collections.ArrayList(hashtable.Values);
        }

        private ObservableCollection<object> _Collection = new ObservableCollection<object>();

        /// <summary>
        /// Stored as an int and read as TabTypeEnum through TabTypeA; List is the default.
        /// </summary>
        public int TabType = (int)TabTypeEnum.List;
        #endregion

        private bool isVisible = true;
        public bool IsVisible
        {
            get
            {
                 return isVisible;            
            }
            set
            {
                isVisible = value;               
            }
        }

        #region
        public int _paramwidth = 76;
        #endregion

        #region other function
        public override BaseNode Init(XmlNode node)
        {
            base.Init(node);
            InitCollection();
            return this;
        }
        public void InitCollection()
        {
            // Collection is always emptied, but the name index is cleared only when Categorys is
            // present.
            Collection.Clear();
            if (Categorys != null)
            {
                hashtable.Clear();
                foreach (Category cate in Categorys)
                {
                    if (cate.Items != null)
                    {
                        foreach (object obj in cate.Items)
                        {
                            Collection.Add(obj);
                            // Only named NameValueItems are indexed, and a duplicate name keeps
                            // the first item.
                            if ((obj is NameValueItem) && ((obj as NameValueItem).Name != null) && (!hashtable.Contains((obj as NameValueItem).Name)))
                            {
                                hashtable.Add((obj as NameValueItem).Name, obj);
                                if (obj is ISubChild)
                                {
                                    // Sub-children are indexed only under an indexed parent and
                                    // are never added to Collection, so they can be reached only
                                    // by name.
                                    foreach (object subchildobj in (obj as ISubChild).SubChildren)
                                    {
                                        if ((subchildobj is NameValueItem) && ((subchildobj as NameValueItem).Name != null) && (!hashtable.Contains((subchildobj as NameValueItem).Name)))
                                        {
                                            hashtable.Add((subchildobj as NameValueItem).Name, subchildobj);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // CustomVisibleA is computed from Collection, so its change is raised after every
            // rebuild.
            OnPropertyChanged("CustomVisibleA");
        }
        #endregion
     
        #region IName
        /// <summary>
        /// Assignments through IName are ignored; renaming goes through NameA.
        /// </summary>
        string IName.Name
        {
            get
            {
                return Name;
            }
            set
            {

            }
        }

        #endregion

        #region Find Atrribute

        /// <summary>
        /// Returns null for a name that is not indexed.
        /// </summary>
        public BaseNode FindBaseNodeByName(string Name)
        {
            if (hashtable.Contains(Name))
                return hashtable[Name] as BaseNode;
            else
                return null;
        }

        #endregion
        /// <summary>
        /// Two passes: every item finishes XmlLoadedTask before any NotifyTrigger, so triggers can
        /// read sibling items that are already loaded.
        /// </summary>
        public void OnXmlLoaded()
        {
            foreach (object obj in _Collection)
            {
                if (obj is NameValueItem)
                {
                    (obj as NameValueItem).XmlLoadedTask();
                }
            }
            foreach (object obj in _Collection)
            {
                if (obj is NameValueItem)
                {
                    (obj as NameValueItem).NotifyTrigger();
                }
            }
        }

        /// <summary>
        ///当一个页面初始化的是时候触发（页面是动态组合的概念）
        ///对页面中的每一项执行InniterBusiness（），用来做例如
        /// 有条件的初始化某些设定值之类的工作这个函数区别与SetParamUnit（）
        /// 所有项执行完之后再对每一项调用OnInniterBusinessFinish（）
        /// </summary>
        public void DoIniter()
        {
            // The foreach casts each element, so Collection must hold only NameValueItem objects
            // here and in DoFinish.
            if (Collection != null)
            {
                foreach (NameValueItem nvi in Collection)
                {                    
                    nvi.InniterBusiness();
                }
                foreach (NameValueItem nvi in Collection)
                {
                    nvi.OnInniterBusinessFinish();
                }
            }
        }


        public void DoFinish()
        {
            if (Collection != null)
            {
                foreach (NameValueItem nvi in Collection)
                {
                    nvi.OnShownFinish();
                }
            }
        }

        public bool InitItemsValueUnit()
        {
            // Locks on the tab so concurrent calls do not interleave; GetItemsValueUnit takes no
            // lock.
            lock (this)
            {
                foreach (BaseNode bn in _Collection)
                {
                    NameValueItem nvi = bn as NameValueItem;

                    if (nvi != null)
                    {
                        // Items with NeedInit false or with a name containing "AddressData" are
                        // skipped; the first -1 from SetParamUnit always shows a timeout message
                        // and stops, leaving later items unsent.
                        if (nvi.NeedInit && (!nvi.Name.Contains("AddressData")))
                        {
                            // 如果设置失败，则弹出超时错误框
                            if (nvi.SetParamUnit() == -1)
                            {
                                string strPromotion = AppLocalizationService.GetLang("Lang_zmqGetOT");

                                DorderixMessageBox.Show("Lang_CommOT", strPromotion + " " + AppLocalizationService.GetLang(nvi.DisplayName) + " " + nvi.ComName, MessageIcons.Error);
                                return false;
                            }
                        }
                    }
                }
            return true;
            }
        }
        public bool GetItemsValueUnit()
        {
            foreach (BaseNode bn in _Collection)
            {
                NameValueItem nvi = bn as NameValueItem;

                if (nvi != null)
                {
                    // Written only to an attached debugger.
                    Debugger.Log(0, "", "VMGetParamName:" + nvi.DisplayName);
                    // The first -1 stops the scan and returns false, so later items are not read;
                    // the message appears only when that item's IsGetShowError is set.
                    if (nvi.GetParamUnit() == -1)
                    {
                        //显示错误提示框
                        if(nvi.IsGetShowError)
                        {
                            string strPromotion = AppLocalizationService.GetLang("Lang_zmqGetOT");

                            DorderixMessageBox.Show("Lang_CommOT", strPromotion + " " + AppLocalizationService.GetLang(nvi.DisplayName) + " " + nvi.ComName, MessageIcons.Error);
                        }                     
                        return false;
                    }                    
                }
            }
            return true;
        }

        public bool CustomVisibleA
        {
            get
            {
                if(Collection.Count > 0)
                {
                    // True only for List tabs that have at least one item with CustomVisibleA
                    // set.
                    return TabTypeA == TabTypeEnum.List && Collection.OfType<NameValueItem>().FirstOrDefault(p => p.CustomVisibleA) != null;
                }
                else
                  return false;
            }
        }

        public bool IsContainDisplayItem
        {
            get
            {
                // True for a List tab with at least one category that reports a display item.
                return TabTypeA == TabTypeEnum.List && CategorysA != null && CategorysA.OfType<Category>().FirstOrDefault(p => p.IsContainDisplayItem) != null;
            }
        }
    }
}
