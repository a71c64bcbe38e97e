/*
 * A user control that shows a tree of Holder groups whose leaves are VmIO entries, and reports
 * clicks on leaf items through OnTreeNodeDoubleClick with the item's data as Param. When the tree
 * loads with a ButtonSelecter as its DataContext, it searches the Holders depth-first for the VmIO
 * that matches the selector's CurValueA. If CurValueA is blank, it looks for the module path last
 * remembered for that entry's type name instead. It then expands branches until the matching
 * TreeViewItem has a container, and selects and focuses it. Every later selection writes its type
 * name and module path into the static LastItemName map, which all instances share and which later
 * loads read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Apps.Log;
using Apps.UIHelper.Extern;
using Apps.XmlParser.ParamTab;
using VM.Core;

namespace Apps.XmlUI.ParamTab
{
    /// <summary>
    /// SubTreeView.xaml 的交互逻辑
    /// </summary>
    public partial class SubTreeView : UserControl
    {

        /// <summary>
        /// Handlers receive the clicked TreeViewItem as sender and its DataContext in
        /// ObjectEventArgs.Param.
        /// </summary>
        public delegate void TreeNodeDoubleClick(object sender, ObjectEventArgs e);
        public event TreeNodeDoubleClick OnTreeNodeDoubleClick;

        public Brush TForeground
        {
            get { return (Brush)GetValue(TForegroundProperty); }
            set { SetValue(TForegroundProperty, value); }
        }

        /// <summary>
        /// Brush for the tree's text. The default brush lives in the property metadata and is
        /// shared by every instance that does not set its own.
        /// </summary>
        public static readonly DependencyProperty TForegroundProperty =
            DependencyProperty.Register("TForeground", typeof(Brush), typeof(SubTreeView), new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#808080"))));

        public Brush TBackground
        {
            get { return (Brush)GetValue(TBackgroundProperty); }
            set { SetValue(TBackgroundProperty, value); }
        }

        public static readonly DependencyProperty TBackgroundProperty =
            DependencyProperty.Register("TBackground", typeof(Brush), typeof(SubTreeView), new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E7E5E4"))));

        public bool IsMultiCheck
        {
            get { return (bool)GetValue(IsMultiCheckProperty); }
            set { SetValue(IsMultiCheckProperty, value); }
        }

        public static readonly DependencyProperty IsMultiCheckProperty =
            DependencyProperty.Register("IsMultiCheck", typeof(bool), typeof(SubTreeView), new PropertyMetadata(false));


        /// <summary>
        /// Maps a VmIO TypeName to the ModulePathName selected last for that type. It is static, so
        /// every SubTreeView in the process reads and writes the same map.
        /// </summary>
        public static Dictionary<string, string> LastItemName { get; set; }

        static SubTreeView()
        {
            LastItemName = new Dictionary<string, string>();
        }
        public SubTreeView()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Acts only when the sender is a TreeViewItem with no child items and a handler is
        /// subscribed. Clicks on branch items raise nothing.
        /// </summary>
        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is TreeViewItem treeViewItem)
            {
                if (treeViewItem.Items.Count == 0)
                {
                    if (OnTreeNodeDoubleClick != null)
                    {
                        ObjectEventArgs args = new ObjectEventArgs()
                        {
                            Param = (sender as FrameworkElement).DataContext
                        };
                        OnTreeNodeDoubleClick(sender, args);
                    }
                }
            }
        }
        #region Function

        /// <summary>
        /// Returns the first VmIO directly in the holder that matches. If there is none, it
        /// recurses into child Holders in order, and the first one that yields a match wins. It
        /// returns null when nothing matches.
        /// </summary>
        private VmIO GetVmIOByCurValueA(Holder hoder, string currentModulePathName)
        {
            if (hoder.EnumEntrysA?.Count == 0)
            {
                return null;
            }
            List<object> list = new List<object>(hoder.EnumEntrysA);

            IEnumerable<VmIO> ioEntries = hoder.EnumEntrysA.Where(h => h is VmIO).Cast<VmIO>();
            IEnumerable<Holder> childHolders = hoder.EnumEntrysA.Where(h => h is Holder).Cast<Holder>();
            var item = ioEntries.FirstOrDefault(v =>
            {
                // With no current path, a VmIO matches only if LastItemName holds its TypeName and
                // the stored path equals its ModulePathName.
                if (string.IsNullOrWhiteSpace(currentModulePathName))
                {
                    if (LastItemName.ContainsKey(v.TypeName))
                    {
                        if (v.ModulePathName == LastItemName[v.TypeName])
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    // Every "[]" is removed before comparing, so "Module1.Out[]" matches a VmIO
                    // whose ModulePathName is "Module1.Out".
                    if (v.ModulePathName == currentModulePathName.Replace("[]", ""))
                    {
                        return true;
                    }
                }

                return false;
            });
            if (item != null)
            {
                return item;
            }
            else
            {

                if (childHolders != null?childHolders.Count()>0:false)
                {
                    foreach (Holder itemKey in childHolders)
                    {
                        VmIO vmio = GetVmIOByCurValueA(itemKey, currentModulePathName);
                        if (vmio != null)
                        {
                            return vmio;
                        }
                    }
                }
                return null;
            }
        }
        #endregion
        /// <summary>
        /// Depth-first search for the container whose DataContext is the same object as data
        /// (reference equality). Items whose container has not been generated are skipped.
        /// </summary>
        private static TreeViewItem FindTreeViewItem(ItemsControl item, object data)
        {
            TreeViewItem target = null;
            for (int i = 0; i < item.Items.Count; i++)
            {
                TreeViewItem temp = item.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;
                if (temp != null)
                {
                    if (temp != null) //这个情况，是目标节点已经加载过了  
                    {
                        if (temp.DataContext == data)
                        {
                            target = temp;
                            break;
                        }
                        else
                        {
                            if (temp.Items.Count > 0)
                            {
                                // Containers of a collapsed branch may not exist yet. Expanding it
                                // and calling UpdateLayout generates them so the recursive search
                                // can reach them.
                                if (temp.IsExpanded == false)
                                {
                                    temp.SetValue(TreeViewItem.IsExpandedProperty, true);
                                    temp.UpdateLayout();
                                }

                                target = FindTreeViewItem(temp, data);
                                if (target != null)
                                {
                                    break;
                                }
                                else
                                {
                                    // A branch that does not hold the target is collapsed again.
                                    // Searched branches off the path therefore end up closed, and
                                    // the ancestors of the match stay expanded.
                                    temp.SetValue(TreeViewItem.IsExpandedProperty, false);
                                    temp.UpdateLayout();
                                }
                            }
                        }
                    }
                }
            }
            return target;
        }
        private void TreeView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                TreeView treeView = sender as TreeView;
                if (treeView is TreeView tree && tree.DataContext is ButtonSelecter ptPattern)
                {
                    // Every top-level Holder is searched. If several of them yield a match, each
                    // one is selected in turn and the last keeps the selection.
                    foreach (var item in tree.ItemsSource)
                    {
                        if (item is Holder hoder)
                        {
                            VmIO vmio = GetVmIOByCurValueA(hoder, ptPattern.CurValueA);
                            if (vmio != null)
                            {
                                TreeViewItem treeItem = FindTreeViewItem(tree, vmio);
                                if (treeItem != null)
                                {
                                    // Setting IsSelected raises Selected, so TreeView_Selected
                                    // stores this same path in LastItemName again.
                                    treeItem.IsSelected = true;
                                    treeItem.Focus();
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so a failed lookup only leaves the tree
                // without a selection.
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// Handles the bubbling Selected event, whose OriginalSource is the TreeViewItem that was
        /// selected. Only items whose data is a VmIO are recorded.
        /// </summary>
        private void TreeView_Selected(object sender, RoutedEventArgs e)
        {
            try
            {
                if (e.OriginalSource is TreeViewItem treeItem)
                {
                    if (treeItem.DataContext is VmIO vmio)
                    {
                        string key = vmio.TypeName;
                        if (LastItemName.ContainsKey(key))
                        {
                            // An existing key is overwritten, so only the newest path per type
                            // name is kept.
                            LastItemName[key] = vmio.ModulePathName;
                        }
                        else
                        {
                            LastItemName.Add(key, vmio.ModulePathName);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }
    }
}
