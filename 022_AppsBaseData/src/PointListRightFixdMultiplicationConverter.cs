/*
 * Builds a copy of a point list with each X multiplied by a width factor and each Y by a height
 * factor, and keeps that copy linked to its source. Convert rebuilds the copy when a different
 * source list arrives and otherwise rescales it in place. Two handlers mirror single-item
 * replacements in both directions and use the shared isChanging flags to stop an edit from echoing
 * back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Apps.BaseData
{
    public class PointListRightFixdMultiplicationConverter 
        : IMultiValueConverter
    {
        /// <summary>
        /// The source list from the last call, compared by reference to decide whether newList is
        /// rebuilt.
        /// </summary>
        IList<Point> left;
        ObservableCollection<Point> newList;
        double fixedWidth;
        double fixedHeight;
        bool isChanging_newList;
        /// <summary>
        /// Each flag is set while a handler writes into the other list, so the Replace event that
        /// write raises is ignored.
        /// </summary>
        bool isChanging_left;
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Input that is not a point list, or any unset value, yields 0 instead of a list.
            if (values[0] == DependencyProperty.UnsetValue ||
                values[0] == null ||
                !(values[0] is IList<Point>) ||
                values[1] == DependencyProperty.UnsetValue ||
                values[2] == DependencyProperty.UnsetValue)
                return 0;
            IList<Point> tempLeft = values[0] as IList<Point>;
            fixedWidth = System.Convert.ToDouble(values[1]);
            if (fixedWidth == 0)
                return double.NaN;
            fixedHeight = System.Convert.ToDouble(values[2]);
            if (fixedHeight == 0)
                return double.NaN;
            // A new source list gets a fresh copy; the same list rescales the copy in place and
            // matches its count.
            if (left == null || left != tempLeft)
            {
                INotifyCollectionChanged oldSource = left as INotifyCollectionChanged;
                if (oldSource != null)
                    CollectionChangedEventManager.RemoveHandler(oldSource, leftCollectionChanged);
                newList = new ObservableCollection<Point>();
                left = tempLeft;
                for (int i = 0; i < left.Count; i++)
                {
                    newList.Add(new Point(left[i].X * fixedWidth, left[i].Y * fixedHeight));
                }
                // The handler is subscribed only after the copy is filled, so the Adds above reach
                // no handler.
                newList.CollectionChanged += NewList_CollectionChanged;
                INotifyCollectionChanged newSource = left as INotifyCollectionChanged;
                if (newSource != null)
                    CollectionChangedEventManager.AddHandler(newSource, leftCollectionChanged);
            }
            else
            {
                // The count may have changed since the copy was built, since adds and
                // removes are not mirrored.
                while (newList.Count > left.Count)
                    newList.RemoveAt(newList.Count - 1);
                for (int i = 0; i < left.Count; i++)
                {
                    if (i < newList.Count)
                        newList[i] = new Point(left[i].X * fixedWidth, left[i].Y * fixedHeight);
                    else
                        newList.Add(new Point(left[i].X * fixedWidth, left[i].Y * fixedHeight));
                }
            }
            return newList;
        }
        private void leftCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    break;
                case NotifyCollectionChangedAction.Remove:
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // The Replace this raises in newList sees the flag and writes nothing back to
                    // the source.
                    isChanging_left = true;
                    if (!isChanging_newList)
                    {
                        // Only the first new item is used: source point (2, 3) with factors 10 and
                        // 20 becomes (20, 60) in the copy.
                        Point left = (Point)e.NewItems[0];
                        newList[e.OldStartingIndex] = new Point(left.X * fixedWidth, left.Y * fixedHeight);
                        isChanging_newList = false;
                    }
                    isChanging_left = false;
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    break;
                default:
                    break;
            }
        }
        private void NewList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    break;
                case NotifyCollectionChangedAction.Remove:
                    break;
                case NotifyCollectionChangedAction.Replace:
                    isChanging_newList = true;
                    // This is true only while leftCollectionChanged is pushing a source change, so
                    // the copy already matches.
                    if (isChanging_left)
                        break;
                    Point newValue = (Point)e.NewItems[0];
                    // Dividing undoes the scaling, so copy point (20, 60) with factors 10 and 20
                    // stores (2, 3). The source's own Replace event is then skipped because
                    // isChanging_newList is still set.
                    left[e.OldStartingIndex] = (new Point(newValue.X / fixedWidth, newValue.Y / fixedHeight));
                    isChanging_newList = false;
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    break;
                default:
                    break;
            }
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Any call throws, so edits reach the source only through the Replace handlers.
            throw new Exception();
        }
    }
}
