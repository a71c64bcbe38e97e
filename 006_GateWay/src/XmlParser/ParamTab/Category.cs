/*
 * A named group of parameter items inside a Tab. Name is the serialized field, and NameA and
 * ItemsA raise PropertyChanged for binding. Visibility is derived from the items' CustomVisibleA
 * flags, and DisplayType returns the runtime type name so that CategoryNoHead can be told apart by
 * name.
 */
using Dorderix.Xml;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.ComponentModel;
using System;
using System.Linq;

namespace GateWay.XmlParser.ParamTab
{
    public class Category : BaseNode, INotifyPropertyChanged,IName
    {
        #region 序列化属性
        //节点名称
        [XmlMark(true)]
        public string Name;
        #endregion

        [field: System.Xml.Serialization.XmlIgnore]
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        public string NameA
        {
            get=> Name;
            set
            {
                Name = value;
                OnPropertyChanged("NameA");
            }
        }
        public ObservableCollection<object> Items;
        public ObservableCollection<object> ItemsA
        {
            get=> Items;

            // The notification is raised even when the same collection is assigned again.
            set
            {
                if(Items != value)
                {
                    Items = value;
                }
                OnPropertyChanged("ItemsA");
            }
        }

        public override string ToString()
        {
            return Name;
        }
        public bool LinePartVisible
        {
            get
            {
                // Gives false only for the first category of the parent Tab. A parent that is not
                // a Tab makes the cast null and the access throw.
                return (GetParentNode() as Tab).Categorys.IndexOf(this) != 0;
            }
        }

        public virtual string DisplayType
        {
            get
            {
                return GetType().Name;
            }
        }

        public bool IsVisible
        {
            get
            {
                int cnt = 0;
                // ItemsA must be non-null here. IsContainDisplayItem gives the same answer but
                // returns false on null.
                foreach (var item in ItemsA)
                {
                    if (item is NameValueItem && (item as NameValueItem).CustomVisibleA)
                       cnt++;
                }
                return cnt > 0;
            }
        }
        string IName.Name
        {
            get
            {
                return this.Name;
            }
            // Assignments through IName are ignored, so the name changes only through Name or
            // NameA.
            set
            {

            }
        }
        public bool IsContainDisplayItem
        {
            get {
                return ItemsA != null && ItemsA.OfType<NameValueItem>().FirstOrDefault(p => p.CustomVisibleA) != null;
            }
        }
    }

    public class CategoryNoHead : Category { }
}
