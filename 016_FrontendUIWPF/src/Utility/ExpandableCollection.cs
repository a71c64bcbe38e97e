using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace FrontendUI.WPF.Utility
{
    /// <summary>
    /// The item list of a control's collection property (table columns, grid cells, tabs, images):
    /// observable, and its public PropertyChanged tells of a change in any of its items (the item is
    /// the sender), so the control saves the list again. It serialises to XML as its items.
    /// </summary>
    public class ExpandableCollection<T> : ObservableCollection<T>, IDisposable where T : INotifyPropertyChanged
    {
        /// <summary>Raised when a property of an item changes.</summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (T item in e.OldItems)
                {
                    item.PropertyChanged -= Item_PropertyChanged;
                }
            }
            if (e.NewItems != null)
            {
                foreach (T item in e.NewItems)
                {
                    item.PropertyChanged += Item_PropertyChanged;
                }
            }
            base.OnCollectionChanged(e);
        }

        protected override void ClearItems()
        {
            foreach (T item in this)
            {
                item.PropertyChanged -= Item_PropertyChanged;
            }
            base.ClearItems();
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(sender, e);
        }

        /// <summary>Stops listening to the items and drops the listeners of the list.</summary>
        public void Dispose()
        {
            foreach (T item in this)
            {
                item.PropertyChanged -= Item_PropertyChanged;
            }
            PropertyChanged = null;
        }
    }
}
