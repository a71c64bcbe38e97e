/*
 * Tab control of the design view whose FrontTabItem tabs each host a DesignSurface. Tabs are found
 * either as the tab object itself or by a DataContext that is reference-equal. Selection changes
 * go through SelectedIndex. The first tab's surface counts as the main surface and the selected
 * tab's as the current one. Removal is handed to the tab's own RemoveSelf, which closes child tabs
 * and takes the tab out of Items.
 */
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FrontendUI.WPF.Helper;
using ICSharpCode.WpfDesign;
using ICSharpCode.WpfDesign.Designer;
using VM.Utility;

namespace FrontendUI.WPF.Controls.Design
{
    /// <summary>
    /// 设计界面标签页控件
    /// </summary>
    public class FrontTabControl : TabControl
    {


        /// <summary>
        /// Plain bool dependency property, false by default; nothing in this class reads it.
        /// </summary>
        public static readonly DependencyProperty LockedProperty =
            DependencyProperty.Register("Locked", typeof(bool), typeof(FrontTabControl), new PropertyMetadata(false));

        const string SelectedContentHostTemplateName = "PART_SelectedContentHost";
        /// <summary>
        /// Cached template part, filled by the first successful lookup in
        /// GetSelectedContentPresenter.
        /// </summary>
        private ContentPresenter _contentPresenter;

        static FrontTabControl()
        {
            // Points the default style key at this type, so the theme style written for
            // FrontTabControl is used instead of the TabControl one.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FrontTabControl),
                new FrameworkPropertyMetadata(typeof(FrontTabControl)));

        }

        /// <summary>
        /// 检测是否锁定
        /// </summary>
        public bool Locked
        {
            get { return (bool)GetValue(LockedProperty); }
            set { SetValue(LockedProperty, value); }
        }


        /// <summary>
        /// 主窗口
        /// </summary>
        public DesignSurface MainDesignSurface
        {
            get
            {
                // Index 0 is taken as the main window's tab. Returns null when there are no tabs
                // or when the first item is not a FrontTabItem.
                if (Items.Count == 0)
                    return null;
                FrontTabItem item = Items[0] as FrontTabItem;
                if (item != null)
                    return item.DesignSurface;
                return null;
            }
        }
        /// <summary>
        /// 当前设计工作区
        /// </summary>
        public DesignSurface CurrentDesignSurface
        {
            get
            {
                if (Items.Count == 0) return null;
                // SelectedIndex is -1 when nothing is selected, so these bounds checks keep Items
                // from being indexed out of range.
                if (SelectedIndex < 0)
                    return null;
                if (SelectedIndex > Items.Count - 1)
                    return null;
                FrontTabItem item = Items[SelectedIndex] as FrontTabItem;
                if (item != null)
                    return item.DesignSurface;
                return null;
            }
        }

        public FrontTabItem CurTabItem
        {
            get { return SelectedItem as FrontTabItem; }
        }

        private ContentPresenter GetSelectedContentPresenter()
        {
            // Before the template is applied the lookup yields null. Assigning null leaves the
            // cache empty, so a later call tries again.
            return _contentPresenter ??  (_contentPresenter = GetTemplateChild(SelectedContentHostTemplateName) as ContentPresenter);
        }


        public void FocusDesigner()
        {
            var content = this.GetSelectedContentPresenter();
            if (content == null) return;
            // Moves keyboard focus to the first focusable element inside the selected tab's
            // content.
            content.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
        }

        private void SetTabItemsHighLight(IList tabs, bool highLight = false)
        {
        }

        private void SetParentHighLight(FrontTabItem tabItem, bool highLight = false)
        {

        }

        private void SetChildHighLight(FrontTabItem tabItem, bool highLight = false)
        {

        }

        /// <summary>
        /// 跳转界面显示
        /// </summary>
        /// <param name="tabItem"></param>
        private void Navigate(FrontTabItem tabItem)
        {
            // If the tab is not found, index stays at -1, and assigning -1 clears the selection.
            int index = -1;
            for (int i = 0; i < Items.Count; i++)
            {
                var item = Items[i] as FrontTabItem;
                if (item == null)
                    continue;
                if (item == tabItem)
                {
                    index = i;
                    break;
                }
            }
            SelectedIndex = index;
        }

        public void Navigate(object datacontext)
        {
            // Accepts either a tab or a tab's DataContext. An unknown DataContext leaves the
            // selection as it is.
            FrontTabItem tab = datacontext as FrontTabItem;
            if (tab != null)
            {
                Navigate(tab);
            }
            else
            {
                int index = GetItemIndex(datacontext);
                if (index < 0) return;
                SelectedIndex = index;
            }
        }


        public FrontTabItem GetItem(object datacontext)
        {
            int index = GetItemIndex(datacontext);
            if (index < 0) return null;
            return Items[index] as FrontTabItem;
        }

        /// <summary>
        /// Linear search that compares DataContext by reference; the first match wins, and -1 means
        /// there is none.
        /// </summary>
        public int GetItemIndex(object datacontext)
        {
            int index = -1;
            for (int i = 0; i < Items.Count; i++)
            {
                var item = Items[i] as FrontTabItem;
                if (item != null && item.DataContext == datacontext)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// A missing tab is ignored. With direct true, the tab skips its Closing event and save and
        /// closes at once.
        /// </summary>
        public void Remove(object datacontext, bool direct = false)
        {
            FrontTabItem item = GetItem(datacontext);
            item?.RemoveSelf(direct);
        }

    }
}
