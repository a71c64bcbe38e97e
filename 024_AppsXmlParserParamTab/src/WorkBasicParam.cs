/*
 * Parameter node that groups child items in a List, exposed both as ItemsA for binding and as
 * SubChildren for lookup. ItemsA notifies on every assignment. GetChildByName returns the first
 * NameValueItem with the given Name, or null when none matches or Items is null.
 */
using System.Linq;
using System.Collections.Generic;

namespace Apps.XmlParser.ParamTab
{
    public class WorkBasicParam : NameValueItem, ISubChild, ISubInfoCollection
    {
        public List<object> Items;
        public List<object> ItemsA
        {
            get
            {
                return Items;
            }
            set
            {
                if (this.Items != value)
                {
                    this.Items = value;
                }
                this.OnPropertyChanged("ItemsA");
            }
        }

        public IList<object> SubChildren
        {
            get
            {
                return this.Items;
            }
        }

        public NameValueItem GetChildByName(string name)
        {
            return SubChildren?.OfType<NameValueItem>().FirstOrDefault(p => p.Name == name);
        }
    }
}
