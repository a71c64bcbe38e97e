/*
 * Acts as a placeholder that is swapped for a copy of another named item once the whole XML has
 * loaded. When added to a list, it records that list and subscribes to the root's XmlLoaded event.
 * The handler unsubscribes, looks up LinkName, and clones the match when it is a NameValueItem. It
 * then puts the clone at this node's position in the recorded list and in the enclosing Tab's
 * Collection, carrying over CustomVisible.
 */
using Dorderix.Xml;
using System;
using System.Collections;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// 链接项目，当XML加载完成后，会与相应的项目绑定到一起。
    /// </summary>
    public class LinkItem : BaseNode
    {
        /// <summary>
        /// 需要链接的项目名称
        /// </summary>
        [XmlMarkAttribute(true)]
        public string LinkName;

        /// <summary>
        /// 是否可见
        /// </summary>
        [XmlMarkAttribute(true)]
        public bool CustomVisible = true;

        /// <summary>
        /// This is the list that received this node; it is cleared once the swap has been made.
        /// </summary>
        private IList tempList;

        /// <summary>
        /// 当被加至列表时
        /// </summary>
        /// <param name="list">列表信息</param>
        public override void AfterAddedToArray(IList list)
        {
            // A null list gets no subscription, so this link is never resolved.
            if (list == null)
                return;
            base.AfterAddedToArray(list);

            tempList = list;

            // This only subscribes when the topmost node is an AlgorithmTabRoot.
            AlgorithmTabRoot root = GetTopBaseNode() as AlgorithmTabRoot;
            if (root != null)
            {
                root.XmlLoaded += new EventHandler(root_XmlLoaded);
            }
        }

        private void root_XmlLoaded(object sender, EventArgs e)
        {
            AlgorithmTabRoot root = sender as AlgorithmTabRoot;
            if (root != null)
            {
                // The handler unsubscribes first, so raising XmlLoaded again cannot repeat the
                // swap.
                root.XmlLoaded -= new EventHandler(root_XmlLoaded);
                NameValueItem nvi = root.FindBaseNodeByName(LinkName) as NameValueItem;
                if (nvi != null)
                {
                    if (tempList != null)
                    {
                        //克隆新的对象，改变属性
                        NameValueItem tempItem = nvi.Clone() as NameValueItem;
                        if (tempItem != null)
                        {
                            // If this node is no longer in the list, the list stays as it is, but
                            // the Tab swap below still runs.
                            int index = tempList.IndexOf(this);
                            if (index >= 0)
                            {
                                tempList.Remove(this);
                                // Each link sets its own visibility on its clone, so one source
                                // item can appear shown in one place and hidden in another.
                                tempItem.CustomVisible = CustomVisible;
                                tempList.Insert(index, tempItem);
                                tempList = null;
                                tempItem.SetParentNode(GetParentNode());
                            }

                            Tab tab = GetParentNode<Tab>();
                            if (tab != null)
                            {
                                index = tab.Collection.IndexOf(this);
                                if (index >= 0)
                                {
                                    tab.Collection.Remove(this);
                                    tab.Collection.Insert(index, tempItem);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
