using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Apps.Interface;
using Apps.XmlParser.ParamTab;
using Dorderix.Xml;

namespace Apps.XmlParser
{
    /// <summary>
    /// Named group of items: of a module's display objects under ParamRoot, of parameter items
    /// under a Tab (there as ParamTab.Category).
    /// </summary>
    public class Category : BaseNode, INotifyPropertyChanged, IName
    {
        [XmlMark(true)]
        public string Name;
        [XmlMark(true)]
        public bool CustomVisible = true;
        [XmlMark(true)]
        public bool SubscribeVisible = true;
        [XmlMark(true)]
        public bool IsDeleteSubscribe = true;
        public ObservableCollection<object> Items;

        private bool lastVisible = true;

        public Category()
        {
            Items = new ObjectCollection(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public string NameA
        {
            get => Name;
            set
            {
                Name = value;
                OnPropertyChanged("NameA");
            }
        }

        string IName.Name
        {
            get => Name;
            set { }
        }

        public ObservableCollection<object> ItemsA
        {
            get => Items;
            set
            {
                Items = value;
                OnPropertyChanged("ItemsA");
            }
        }

        public bool CustomVisibleA
        {
            get => CustomVisible;
            set
            {
                if (CustomVisible != value)
                {
                    CustomVisible = value;
                    OnPropertyChanged("CustomVisibleA");
                    VisibleChanged();
                }
            }
        }

        public bool SubscribeVisibleA
        {
            get => SubscribeVisible;
            set
            {
                SubscribeVisible = value;
                OnPropertyChanged("SubscribeVisibleA");
            }
        }

        public bool IsDeleteSubscribeA
        {
            get => IsDeleteSubscribe;
            set
            {
                IsDeleteSubscribe = value;
                OnPropertyChanged("IsDeleteSubscribeA");
            }
        }

        /// <summary>
        /// Shown when it is not hidden itself and at least one of its items is visible.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return CustomVisible && Items != null && Items.OfType<NameValueItem>().Any(p => p.CustomVisibleA);
            }
        }

        /// <summary>
        /// Called when an item's visibility changed: true when the category's own visibility
        /// changed with it, so the tab has to recompute too.
        /// </summary>
        public bool VisibleChanged()
        {
            bool visible = IsVisible;
            if (visible == lastVisible)
            {
                return false;
            }
            lastVisible = visible;
            OnPropertyChanged("IsVisible");
            return true;
        }

        public virtual string DisplayType
        {
            get { return GetType().Name; }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
