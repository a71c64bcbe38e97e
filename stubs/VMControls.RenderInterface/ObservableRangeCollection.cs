// Stand-in for the vision platform's VMControls.RenderInterface.ObservableRangeCollection: a collection that adds and removes many items at once.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace VMControls.RenderInterface
{
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items.ToList())
            {
                Add(item);
            }
        }

        public void RemoveRange(int index, int count)
        {
            for (int i = 0; i < count; i++)
            {
                RemoveAt(index);
            }
        }
    }
}
