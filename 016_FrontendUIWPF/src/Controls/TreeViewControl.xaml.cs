using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace FrontendUI.WPF.Controls
{
    /// <summary>A tree of items given as a flat list, each with its ID and its parent's ID.</summary>
    public partial class TreeViewControl : TreeView
    {
        public TreeViewControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the items as a tree: an item is placed under the item whose ID is its parent ID, and
        /// at the top when there is none. Each node holds its item in Tag.
        /// </summary>
        public void SetItemsSourceData<T>(IEnumerable<T> items, Func<T, string> caption, Func<T, object> id, Func<T, object> parentId)
        {
            var nodes = items.Select(p => new CommonTreeViewItemModel { Caption = caption(p), Id = id(p), Tag = p, TagType = typeof(T) }).ToList();
            var roots = new List<CommonTreeViewItemModel>();
            foreach (var node in nodes)
            {
                object parentKey = parentId((T)node.Tag);
                node.Parent = parentKey == null ? null : nodes.FirstOrDefault(p => !ReferenceEquals(p, node) && Equals(p.Id, parentKey));
                if (node.Parent == null)
                {
                    roots.Add(node);
                }
                else
                {
                    node.Parent.Children.Add(node);
                }
            }
            ItemsSource = roots;
        }
    }
}
