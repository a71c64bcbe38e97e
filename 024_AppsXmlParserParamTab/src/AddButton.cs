/*
 * Reveals hidden related parameter items one at a time when the button's click command runs. Init
 * removes whitespace from the comma-separated RelateItems and RelateValues strings and splits them
 * into two lists paired by position. On the first click, each named item is looked up in the
 * grandparent Tab and the results are cached. Each click first checks how many related items are
 * visible against MaxCount. Then, if the current selection is an EnumEntry, the first hidden
 * related item whose paired value equals the selection's StrValue is moved to just before this
 * button in both the parent Category and the Tab collection, and made visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Dorderix.Xml;
using Mvvm.Commands;
using System.Windows.Input;
using VM.Controls;
using Apps.Localization;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// NGui界面的 添加按钮，可以根据RelateItems和RelateValues属性将多个参数联系起来,类似于单分支的selete_nblock
    /// </summary>
    public class AddButton : NameValueItem
    {
        /// <summary>
        /// 可以设置的最多的列表个数
        /// </summary>
        public int MaxCount;

        /// <summary>
        /// //关联的参数控件的Name值
        /// </summary>
        public string RelateItems;

        /// <summary>
        /// 关联的参数控件具体的值,与RelateItemList一一对应
        /// </summary>
        public string RelateValues;
        /// <summary>
        /// Backing field for CurValueA. Only an EnumEntry held here can reveal an item in
        /// ClickCommandCmdExecute; any other value just passes the count check.
        /// </summary>
        private object CurValue;

        /// <summary>
        /// 枚举类型的解析 List
        /// </summary>
        public ObservableCollection<object> EnumEntrys;

        /// <summary>
        /// 关联的参数控件的Name值集合
        /// </summary>
        private List<string> RelateItemList;

        /// <summary>
        /// 关联的参数控件具体的值集合,与RelateItemList一一对应
        /// </summary>
        private string[] RelateValueList;

        /// <summary>
        /// 保存ComboBoxItem
        /// </summary>
        private Object HeaderItem;
        /// <summary>
        /// Cache of resolved related nodes, built on the first click. It stays null until then, so
        /// GetCurCount can only run after ClickCommandCmdExecute has filled it.
        /// </summary>
        private List<BaseNode> RelateNode;
        #region 命令属性实现

        /// <summary>
        /// 点击事件命令
        /// </summary>
        private DelegateCommand _ClickCommand = null;

        public object CurValueA
        {
            get
            {
                return CurValue;
            }
            set
            {
                CurValue = value;
                OnPropertyChanged("CurValueA");
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<object> EnumEntrysA
        {
            get
            {
                return EnumEntrys;
            }
            set
            {
                // Change notification is raised even when the same collection is assigned again.
                if (EnumEntrys != value)
                {
                    EnumEntrys = value;
                }
                OnPropertyChanged("EnumEntrysA");
            }
        }

        #endregion

        #region 初始化
        /// <summary>
        /// 初始化类型解析
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public override BaseNode Init(System.Xml.XmlNode node)
        {

            // The cleanup below runs after base.Init, so it works on whatever RelateItems and
            // RelateValues hold once base initialisation is done.
            base.Init(node);

            // 对可修改的参数解析
            if (!string.IsNullOrEmpty(RelateItems))
            {
                // Stripping CR, LF, tab and spaces lets the list be written across lines: "a, b,\n
                // c" becomes "a,b,c" and splits into ["a","b","c"]. A trailing comma leaves an
                // empty last entry.
                RelateItems = RelateItems.Replace("\r", "");
                RelateItems = RelateItems.Replace("\n", "");
                RelateItems = RelateItems.Replace("\t", "");
                RelateItems = RelateItems.Replace(" ", "");
                RelateItemList = RelateItems.Split(',').ToList();
            }

            if (!string.IsNullOrEmpty(RelateValues))
            {
                RelateValues = RelateValues.Replace("\r", "");
                RelateValues = RelateValues.Replace("\n", "");
                RelateValues = RelateValues.Replace("\t", "");
                RelateValues = RelateValues.Replace(" ", "");
                // Entry i of RelateValueList is the selection value that reveals entry i of
                // RelateItemList.
                RelateValueList = RelateValues.Split(',');
            }

            return this;
        }

        public ICommand ClickCommand
        {
            get
            {
                // The command is created on first access and reused afterwards.
                if (_ClickCommand == null)
                    _ClickCommand = new DelegateCommand(ClickCommandCmdExecute);
                return _ClickCommand;
            }
        }
        #endregion
        private void ClickCommandCmdExecute()
        {
            // Names are resolved only once. A name that is not found on the first click is never
            // added later.
            if (RelateNode == null)
            {
                RelateNode = new List<BaseNode>();
                // The grandparent must be a Tab. Otherwise RelateNode stays empty and later clicks
                // stop at the count check or do nothing.
                Tab tab = GetParentNode(2) as Tab;

                if (tab != null && RelateItemList != null)
                {
                    foreach (var item in RelateItemList)
                    {
                        BaseNode node = tab.FindBaseNodeByName(item);
                        if (node != null)
                        {
                            RelateNode.Add(node);
                        }
                    }
                }
            }



            int count = GetCurCount();
            if (count == 0) HeaderItem = null;
            // Example: with MaxCount 3 and three related items already visible, a warning is shown
            // and nothing is revealed. With MaxCount left at 0, every click warns.
            if (count >= MaxCount)
            {
                DorderixMessageBox.Show($"{AppLocalizationService.GetLang("最多添加")}:{MaxCount}", MessageButtons.OK, MessageIcons.Warning);
                return;
            }


            if (CurValue is EnumEntry && RelateItemList != null)
            {
                foreach (var item in RelateNode)
                {
                    if (item is NameValueItem)
                    {
                        // Only hidden items are candidates. The break below means one click
                        // reveals at most one item.
                        if (!(item as NameValueItem).CustomVisibleA)
                        {
                            // The paired value is found through the item's name. With items "a,b",
                            // values "1,2" and a selection whose StrValue is "2", item b is
                            // revealed.
                            if (RelateValueList[RelateItemList.IndexOf((item as NameValueItem).Name)] == (CurValue as EnumEntry).StrValue)
                            {
                                // Removing the item first and then inserting at IndexOf(this) puts
                                // it directly before the button. The index is taken after the
                                // removal, so it stays correct when the item was earlier in the
                                // list.
                                Category category = this.GetParentNode() as Category;
                                category.ItemsA.Remove(item);
                                category.ItemsA.Insert(category.ItemsA.IndexOf(this), item);

                                Tab tab = this.GetParentNode(2) as Tab;
                                if (tab != null)
                                {
                                    tab.Collection.Remove(item);
                                    tab.Collection.Insert(tab.Collection.IndexOf(this), item);
                                }
                                (item as NameValueItem).CustomVisibleA = true;
                                break;

                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Counts the related nodes that are NameValueItems and currently visible. MaxCount is
        /// checked against this number.
        /// </summary>
        private int GetCurCount()
        {
            int count = 0;
            foreach (var item in RelateNode)
            {
                if (item is NameValueItem && (item as NameValueItem).CustomVisibleA)
                {
                    count++;
                }
            }
            return count;
        }

        #region 参数

        public override int GetParamUnit()
        {
            return 0;
        }

        public override int SetParamUnit()
        {
            return 0;
        }
        #endregion

    }
}
