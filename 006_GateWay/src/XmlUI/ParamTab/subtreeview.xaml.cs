/*
 * A user control whose tree reports clicks on leaf nodes. Both handlers act only when the sender
 * is a TreeViewItem with no child items, and pass that item's DataContext as
 * ObjectEventArgs.Param. TForeground, TBackground and IsMultiCheck are dependency properties the
 * view can bind to.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GateWay.XmlParser.ParamTab;
using GateWay.Data.Common;
using System.Windows.Input;

namespace GateWay.XmlUI.ParamTab
{
    /// <summary>
    /// SubTreeView.xaml 的交互逻辑
    /// </summary>
    public partial class SubTreeView : UserControl
    {

        /// <summary>
        /// Grey text on a light grey background by default.
        /// </summary>
        public static readonly DependencyProperty TForegroundProperty = DependencyProperty.Register("TForeground",
                typeof(Brush),
                typeof(SubTreeView),
                new PropertyMetadata((Brush)(new BrushConverter().ConvertFromString("#808080"))));

        public static readonly DependencyProperty TBackgroundProperty = DependencyProperty.Register("TBackground",
                typeof(Brush),
                typeof(SubTreeView),
                new PropertyMetadata((Brush)(new BrushConverter().ConvertFromString("#E7E5E4"))));

        /// <summary>
        /// IsMultiCheck is not read by any code here.
        /// </summary>
        public static readonly DependencyProperty IsMultiCheckProperty = DependencyProperty.Register("IsMultiCheck",
                typeof(bool),
                typeof(SubTreeView),
                new PropertyMetadata(false));


        public delegate void TreeNodeDoubleClick(object sender, ObjectEventArgs e);
        public event TreeNodeDoubleClick OnTreeNodeDoubleClick;

        public delegate void TreeNodeSingleClick(object sender, ObjectEventArgs e);
        public event TreeNodeSingleClick OnTreeNodeSingleClick;


        public SubTreeView()
        {
            InitializeComponent();
        }

        public Brush TForeground
        {
            get
            {
                return (Brush)GetValue(TForegroundProperty);
            }
            set
            {
                SetValue(TForegroundProperty, value);
            }
        }

        public Brush TBackground
        {
            get { return (Brush)GetValue(TBackgroundProperty); }
            set { SetValue(TBackgroundProperty, value); }
        }

        public bool IsMultiCheck
        {
            get { return (bool)GetValue(IsMultiCheckProperty); }
            set { SetValue(IsMultiCheckProperty, value); }
        }

        /// <summary>
        /// Raises OnTreeNodeDoubleClick on every mouse-down it receives; it does not look at
        /// e.ClickCount.
        /// </summary>
        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any sender that is not a TreeViewItem makes the handler do nothing.
            TreeViewItem activeNode = sender as TreeViewItem;
            if (activeNode != null)
            {
                // Nodes that have children are skipped, so only leaves raise the event.
                if (activeNode.Items.Count == 0)
                {
                    if (OnTreeNodeDoubleClick != null)
                    {
                        ObjectEventArgs eventArg = new ObjectEventArgs();
                        // DataContext is the data item behind the clicked node, not the visual
                        // element.
                        eventArg.Param = (sender as FrameworkElement).DataContext;
                        OnTreeNodeDoubleClick(sender, eventArg);
                    }
                }
            }
        }

        /// <summary>
        /// 鼠标左键抬起事件
        /// </summary>
        private void TextBlock_MouseLButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Uses the same leaf-only rule as TextBlock_MouseDown, but raises
            // OnTreeNodeSingleClick instead.
            TreeViewItem activeNode = sender as TreeViewItem;
            if (activeNode != null)
            {
                if (activeNode.Items.Count == 0)
                {
                    if (OnTreeNodeSingleClick != null)
                    {
                        ObjectEventArgs eventArg = new ObjectEventArgs();
                        eventArg.Param = (sender as FrameworkElement).DataContext;
                        OnTreeNodeSingleClick(sender, eventArg);
                    }
                }
            }
        }
    }
}
