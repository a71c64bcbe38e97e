/*
 * A ComboBox whose template hosts a TreeView named PART_TreeView. A left click on a leaf node goes
 * to SingleClickCommand, which raises OnTreeNodeSingleClick, closes the drop-down and stores the
 * node's data in ExternSelectedItem. Any change to ExternSelectedItem raises
 * Selector.SelectedEvent with the old value as the removed item and the new value as the added
 * item. NotifyComboBoxItemMouseDown also closes the drop-down and sets ExternSelectedItem, but it
 * does not raise OnTreeNodeSingleClick.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Apps.UIHelper.Extern;


namespace Apps.XmlUI.ParamTab
{
    public partial class TreeViewCombobox : ComboBox
    {
        public delegate void TreeNodeSingleClick(object sender, ObjectEventArgs e);
        public event TreeNodeSingleClick OnTreeNodeSingleClick;

        public Style ToggleButtonStyle
        {
            get { return (Style)GetValue(ToggleButtonStyleProperty); }
            set { SetValue(ToggleButtonStyleProperty, value); }
        }

        public static readonly DependencyProperty ToggleButtonStyleProperty =
            DependencyProperty.Register("ToggleButtonStyle", typeof(Style), typeof(TreeViewCombobox), new PropertyMetadata(null));

        public DataTemplate ExternSelectedItemTemplate
        {
            get { return (DataTemplate)GetValue(ExternSelectedItemTemplateProperty); }
            set { SetValue(ExternSelectedItemTemplateProperty, value); }
        }

        public static readonly DependencyProperty ExternSelectedItemTemplateProperty =
            DependencyProperty.Register("ExternSelectedItemTemplate", typeof(DataTemplate), typeof(TreeViewCombobox), new PropertyMetadata(null));

        public object ExternSelectedItem
        {
            get { return GetValue(ExternSelectedItemProperty); }
            set { SetValue(ExternSelectedItemProperty, value); }
        }

        public static readonly DependencyProperty ExternSelectedItemProperty =
            DependencyProperty.Register("ExternSelectedItem", typeof(object), typeof(TreeViewCombobox), new PropertyMetadata(null, new PropertyChangedCallback(OnExternSelectedItemChanged)));

        /// <summary>
        /// The property is registered on TreeViewCombobox, so d is an instance of it. Even the
        /// first assignment raises the event, with a removed list that holds a single null.
        /// </summary>
        private static void OnExternSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeViewCombobox treeViewCombobox = d as TreeViewCombobox;
            treeViewCombobox.RaiseEvent(new SelectedItemEventArgs(Selector.SelectedEvent, new System.Collections.Generic.List<object>() { e.OldValue }, new System.Collections.Generic.List<object>() { e.NewValue }));
        }

        /// <summary>
        /// Carries the old and new value to Selected listeners, which use RoutedEventHandler.
        /// </summary>
        private class SelectedItemEventArgs : SelectionChangedEventArgs
        {
            public SelectedItemEventArgs(RoutedEvent id, System.Collections.IList removedItems, System.Collections.IList addedItems)
                : base(id, removedItems, addedItems)
            {
            }

            protected override void InvokeEventHandler(System.Delegate genericHandler, object genericTarget)
            {
                ((RoutedEventHandler)genericHandler)(genericTarget, this);
            }
        }

        static TreeViewCombobox()
        {
            // Makes WPF look up the default style keyed by TreeViewCombobox instead of the
            // ComboBox style, so the template that holds PART_TreeView is used.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeViewCombobox), new FrameworkPropertyMetadata(typeof(TreeViewCombobox)));
        }
        public TreeViewCombobox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A click on a node without children in the popup's tree picks it (SingleClickCommand);
        /// a click on a branch only opens or closes it.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // If the applied template has no PART_TreeView, no click handling is wired up.
            if (GetTemplateChild("PART_TreeView") is TreeView treeView)
            {
                // Handles the tunnelling preview of the mouse-up, so it runs before the TreeView
                // processes the release.
                treeView.PreviewMouseLeftButtonUp += (sender, e) =>
                {
                    // Finds the TreeViewItem that contains the clicked element. A node with child
                    // items is left to the TreeView, which only opens or closes it.
                    if (ItemsControl.ContainerFromElement(null, e.OriginalSource as DependencyObject) is TreeViewItem item && !item.HasItems)
                        SingleClickCommand(treeView, item, this);
                };
            }
        }
        internal void NotifyComboBoxItemMouseDown(TreeView treeView, TreeViewItem treeViewItem)
        {
            IsDropDownOpen = false;
            ExternSelectedItem = treeViewItem.DataContext;
        }
        /// <summary>
        /// The node is picked only when OnTreeNodeSingleClick has a subscriber. With no subscriber,
        /// the drop-down stays open and ExternSelectedItem is not changed.
        /// </summary>
        internal void SingleClickCommand(TreeView treeView, TreeViewItem treeViewItem, object sender)
        {
            if (OnTreeNodeSingleClick != null)
            {
                ObjectEventArgs args = new ObjectEventArgs { Param = treeViewItem.DataContext };
                OnTreeNodeSingleClick(sender, args);
                IsDropDownOpen = false;
                // This is set after the subscriber runs, so the SelectedEvent raised by the
                // property change comes after OnTreeNodeSingleClick.
                ExternSelectedItem = treeViewItem.DataContext;
            }
        }
    }
}
