/*
 * Node model for a generic tree view: each node carries an id, a caption, an expanded flag, a
 * parent link, a child list and an untyped tag with its type. Only Caption and IsExpanded raise
 * PropertyChanged, so changes to the other members reach bound views only when they are read
 * again.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace FrontendUI.WPF.Controls
{
    public class CommonTreeViewItemModel : INotifyPropertyChanged
    {
        protected object id;

        public object Id
        {
            get
            {
                return  id;
            }
            set
            {
                id = value;
            }
        }

        protected string caption;

        public string Caption
        {
            get
            {
                return  caption;
            }
            set
            {
                caption = value;
                if (this.PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Caption"));
                }
            }
        }



        protected bool isExpanded;

        public bool IsExpanded
        {
            get
            {
                return  isExpanded;
            }
            set
            {
                isExpanded = value;
                if (this.PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsExpanded"));
                }
            }
        }



        /// <summary>
        /// Parent is not set when a node is added to Children; callers keep the two links in step
        /// themselves.
        /// </summary>
        protected CommonTreeViewItemModel parent;

        public CommonTreeViewItemModel Parent
        {
            get
            {
                return  parent;
            }
            set
            {
                parent = value;
            }
        }

        /// <summary>
        /// Starts as an empty list, so Children is non-null unless a caller assigns null.
        /// </summary>
        protected List<CommonTreeViewItemModel> children = new List<CommonTreeViewItemModel>();

        public List<CommonTreeViewItemModel> Children
        {
            get
            {
                return  children;
            }
            set
            {
                children = value;
            }
        }

        public object Tag { get; set; }

        /// <summary>
        /// Set by callers next to Tag; nothing here checks that it matches Tag's runtime type.
        /// </summary>
        public System.Type TagType { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

    }
}
