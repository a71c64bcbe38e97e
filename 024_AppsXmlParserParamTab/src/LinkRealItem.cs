/*
 * When Init runs, subscribes to the root's XmlLoaded event if the topmost node is an
 * AlgorithmTabRoot. After loading, it finds the item named LinkName and stores it in the enclosing
 * NameValueItem.
 */
using Dorderix.Xml;
using System;
using System.Xml;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// 链接后设置新的属性，一定要加载到List的最外层
    /// </summary>
    public class LinkRealItem : BaseNode
    {
        /// <summary>
        /// 需要链接的项目名称
        /// </summary>
        public string LinkName;

        /// <summary>
        /// 目标属性名称，目标属性是一个字符串
        /// </summary>
        public string TargetPropertyName;

        /// <summary>
        /// 对某结点进行初始化操作
        /// </summary>
        /// <param name="node">XML节点</param>
        /// <returns>BaseNode</returns>
        public override BaseNode Init(XmlNode node)
        {
            base.Init(node);

            AlgorithmTabRoot root = GetTopBaseNode() as AlgorithmTabRoot;
            if (root != null)
            {
                root.XmlLoaded += new EventHandler(root_XmlLoaded);
            }
            return this;
        }

        private void root_XmlLoaded(object sender, EventArgs e)
        {
            AlgorithmTabRoot root = sender as AlgorithmTabRoot;
            if (root != null)
            {
                root.XmlLoaded -= new EventHandler(root_XmlLoaded);
                NameValueItem nvi = root.FindBaseNodeByName(LinkName) as NameValueItem;
                NameValueItem current = GetParentNode<NameValueItem>();
                if (nvi != null && current != null)
                {
                    // The property name gets "A" appended, so TargetPropertyName "Source" sets
                    // SourceA, and it receives the found item itself, not a clone.
                    current.SetPropertyValueByName(TargetPropertyName + "A", nvi);
                }
            }
        }
    }
}
