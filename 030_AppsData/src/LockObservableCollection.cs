using System.Collections.ObjectModel;

namespace Apps.Data
{
    /// <summary>
    /// An observable list that several threads may change, as the log adds lines from any thread:
    /// each change runs under one lock.
    /// </summary>
    public class LockObservableCollection<T> : ObservableCollection<T>
    {
        private readonly object syncRoot = new object();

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
