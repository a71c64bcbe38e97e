using System.Collections.ObjectModel;
using System.Windows.Data;

namespace Apps.Data
{
    /// <summary>
    /// An observable list that threads other than the UI's may change, as the log adds lines from
    /// any thread: each change runs under one lock, which WPF's views of the list also take.
    /// </summary>
    public class LockObservableCollection<T> : ObservableCollection<T>
    {
        private readonly object syncRoot = new object();

        public LockObservableCollection()
        {
            BindingOperations.EnableCollectionSynchronization(this, syncRoot);
        }

        protected override void InsertItem(int index, T item)
        {
            lock (syncRoot) base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            lock (syncRoot) base.RemoveItem(index);
        }

        protected override void SetItem(int index, T item)
        {
            lock (syncRoot) base.SetItem(index, item);
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            lock (syncRoot) base.MoveItem(oldIndex, newIndex);
        }

        protected override void ClearItems()
        {
            lock (syncRoot) base.ClearItems();
        }
    }
}
