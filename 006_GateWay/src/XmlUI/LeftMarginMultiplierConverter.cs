/*
 * Turns a TreeViewItem into a left margin proportional to its nesting depth, so nested rows
 * indent. Depth is found by walking up the visual tree to each enclosing TreeViewItem until the
 * TreeView is reached; any value that is not a TreeViewItem gets a zero margin.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace GateWay.XmlUI
{
    /// <summary>
    /// 增加左对齐
    /// </summary>
    public class LeftMarginMultiplierConverter : IValueConverter
    {
        public double Length { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var item = value as TreeViewItem;

            if (item == null)
                return new Thickness(0);

            // For example, Length 19 and an item two levels deep give a left margin of 38.
            return new Thickness(Length * (item.GetDepth()), 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public static class TreeViewItemExtensions
    {
        public static int GetDepth(this TreeViewItem item)
        {
            TreeViewItem parent;
            // The loop body returns on its first pass, so this acts as an if: each ancestor adds
            // one through recursion, and a top-level item gives 0.
            while ((parent = GetParent(item)) != null)
            {
                return parent.GetDepth() + 1;
            }
            return 0;
        }

        private static TreeViewItem GetParent(TreeViewItem item)
        {
            var parent = VisualTreeHelper.GetParent(item);

            //获取父级
            while (!(parent is TreeViewItem || parent is TreeView))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as TreeViewItem;
        }
    }

}
