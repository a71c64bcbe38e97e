/*
 * A TabControl that selects the first tab when it gets a non-empty list as its items source and
 * has no selection yet.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Apps.XmlUI
{
    /// <summary>
    /// 自定义参数配置TabControl
    /// </summary>
    public class TabControlFx : TabControl
    {

        /// <summary>
        /// 当ItemsSource改变时，自动选中第一个Tab项
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ItemsControl.ItemsSourceProperty)
            {
                IList itemsSource;
                // Only an IList with at least one item triggers this; other enumerables, empty
                // lists and an existing selection leave SelectedIndex as it is.
                if (SelectedIndex == -1 && (itemsSource = e.NewValue as IList) != null && itemsSource.Count > 0)
                {
                    SelectedIndex = 0;
                }
            }
        }
    }
}
