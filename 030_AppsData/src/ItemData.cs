using System.Collections;
using System.Collections.Generic;
using GateWay.Data;

namespace Apps.Data
{
    /// <summary>
    /// A node of a menu or palette tree read from XML: its name (as written, not translated), its
    /// child items, whether it can be clicked, and an object its view attaches.
    /// </summary>
    public class ItemData : NotifyPropertyChangedBaseNode
    {
        public string name;
        public List<ItemData> items = new List<ItemData>();
        private bool isEnabled = true;

        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public virtual IList Items
        {
            get { return items; }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }
        }

        public object Tag { get; set; }

        /// <summary>Every item under this one, each followed by its own descendants.</summary>
        public List<ItemData> GetAllChildren()
        {
            List<ItemData> all = new List<ItemData>();
            if (Items != null)
            {
                foreach (ItemData child in Items)
                {
                    all.Add(child);
                    all.AddRange(child.GetAllChildren());
                }
            }
            return all;
        }
    }
}
