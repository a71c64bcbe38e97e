/*
 * Holds an observable collection of child parameters as one group, together with a data name, a
 * command name and an add-enabled flag that the view binds to. SubChildren exposes the children,
 * and GetChildByName searches them by Name. The setters store their values and raise notices; none
 * of them validates input.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// 参数组
    /// </summary>
    public class ParamGroup : NameValueItem, ISubChild, ISubInfoCollection
    {
        /// <summary>
        /// Stored for binding only; this class does not use it.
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
        /// <summary>
        /// Only carried as text; this class does not run the command.
        /// </summary>
        public string CommandName;
        /// <summary>命令执行-删除指定名称指定张的点集</summary>
        public string CommandNameA
        {
            get { return CommandName; }
            set
            {
                CommandName = value;
                OnPropertyChanged("CommandNameA");
            }
        }

        /// <summary>获取或设置参数指定数据列表</summary>
        public ObservableCollection<object> Items;
        public ObservableCollection<object> ItemsA
        {
            get { return Items; }
            set
            {
                if (Items != value)
                {
                    Items = value;
                }
                // Raised even when the same collection is assigned, so bindings refresh; changes
                // inside the collection notify through its own events.
                OnPropertyChanged("ItemsA");
            }
        }

        /// <summary>添加行列使能：禁/使能</summary>
        public bool AddEnable = true;
        /// <summary>可绑定UI使用-添加行列使能：禁/使能</summary>
        public bool AddEnableA
        {
            get
            {
                return AddEnable;
            }
            set
            {
                // Notifies on every set, even when the flag is unchanged; it starts as true.
                AddEnable = value;
                OnPropertyChanged("AddEnableA");
            }
        }
        /// <summary>获取字符串子节点</summary>
        public IList<object> SubChildren
        {
            get
            {
                // Returns the collection itself as IList<object>, not a copy.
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
                // Non-NameValueItem entries are skipped, and the first match wins; a null
                // collection gives null.
                if (child != null && child.Name == name) return child;
            }
            return null;
        }
    }
}
