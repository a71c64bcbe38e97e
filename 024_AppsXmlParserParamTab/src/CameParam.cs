/*
 * Groups a list of child output parameters under one node, exposes the list to the UI as sub-rows
 * and finds a child by its Name.
 */
using System.Collections.Generic;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// 划线工具输出参数
    /// </summary>
    public class CameParam : NameValueItem, ISubChild, ISubInfoCollection
    {
        /// <summary>
        /// Child nodes, which may be null; SubChildren and GetChildByName both read this same list.
        /// </summary>
        public List<object> Items;
        /// <summary>行列输出参数列表（可绑定UI使用）</summary>
        public List<object> ItemsA
        {
            get { return Items; }
            set
            {
                if (Items != value)
                {
                    Items = value;
                }
                // Raised even when the same list is assigned again, which makes bound views
                // refresh.
                OnPropertyChanged("ItemsA");
            }
        }
        /// <summary>UI可绑定的属性, 使UI显示多个子节点</summary>
        public IList<object> SubChildren
        {
            get
            {
                // Returns the list itself, not a copy, so changes made through it change Items.
                return Items;
            }
        }
        /// <summary>根据名字返回元素节点</summary>
        /// <param name="name">名字</param>
        /// <returns>元素节点</returns>
        public NameValueItem GetChildByName(string name)
        {
            if (Items == null) return null;
            foreach (var item in Items)
            {
                NameValueItem child = item as NameValueItem;
                // Entries that are not NameValueItem are skipped, and the first match wins when
                // names repeat; a null list gives null.
                if (child != null && child.Name == name) return child;
            }
            return null;
        }
    }
}
