/*
 * Keeps the list of child output parameters for a move-and-grasp step, exposing it to the UI as
 * sub-rows and searching it by child Name.
 */
using System.Collections.Generic;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// 运动抓取输出参数
    /// </summary>
    public class MoveGraspParam : NameValueItem, ISubChild, ISubInfoCollection
    {
        /// <summary>
        /// Child nodes, which may be null; all three members below read this same list.
        /// </summary>
        public List<object> Items;
        /// <summary>运动抓取输出参数列表（可绑定UI使用）</summary>
        public List<object> ItemsA
        {
            get { return Items; }
            set
            {
                if (Items != value)
                {
                    Items = value;
                }
                // The notice is raised even when the same list is assigned, which makes bindings
                // refresh.
                OnPropertyChanged("ItemsA");
            }
        }
        /// <summary>UI可绑定的属性, 使UI显示多个子节点</summary>
        public IList<object> SubChildren
        {
            get
            {
                // Returns the list itself, not a copy.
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
                // Non-NameValueItem entries are skipped, and the first match wins when names
                // repeat; a null list gives null.
                if (child != null && child.Name == name) return child;
            }
            return null;
        }
    }
}
