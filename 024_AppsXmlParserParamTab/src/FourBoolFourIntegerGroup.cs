/*
 * Holds an observable collection of child parameter nodes, together with a data name and a command
 * name for the view. SubChildren exposes the children, and GetChildByName searches them by Name.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// Float2参数
    /// </summary>
    public class FourBoolFourIntegerGroup : NameValueItem, ISubChild, ISubInfoCollection
    {
        /// <summary>
        /// Plain text the view binds to; this class does not use it.
        /// </summary>
        public string DataName;
        /// <summary>绑定源-删除指定名称指定张的点集</summary>
        public string DataNameA
        {
            get { return DataName; }
            set
            {
                DataName = value;
                OnPropertyChanged("DataNameA");
            }
        }
        /// <summary>命令执行-删除指定名称指定张的点集</summary>
        public string CommandName;
        /// <summary>
        /// Notifies on every set, even with unchanged text.
        /// </summary>
        public string CommandNameA
        {
            get { return CommandName; }
            set
            {
                CommandName = value;
                OnPropertyChanged("CommandNameA");
            }
        }

        /// <summary>获取或设置Float2参数指定数据列表</summary>
        public ObservableCollection<object> Items;
        /// <summary>
        /// Adding or removing items notifies through the collection itself; this setter's notice
        /// covers replacing the whole collection and fires even when the same instance is assigned.
        /// </summary>
        public ObservableCollection<object> ItemsA
        {
            get { return Items; }
            set
            {
                if (Items != value)
                {
                    Items = value;
                }
                OnPropertyChanged("ItemsA");
            }
        }

        /// <summary>获取Float2子节点</summary>
        public IList<object> SubChildren
        {
            get
            {
                // Returns the collection itself as IList<object>, so edits made through it reach
                // Items and raise its collection events.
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
                // Entries that are not NameValueItem are skipped, and the first match wins; a null
                // collection gives null.
                if (child != null && child.Name == name) return child;
            }
            return null;
        }
    }
}
