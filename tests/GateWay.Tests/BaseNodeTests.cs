/*
 * Loads a small XML tree into node classes built on BaseNode and checks how the loader fills them.
 * Element names pick classes in the default namespace. Attributes and child elements fill public
 * fields of the same name, collection fields gather child nodes, and each node is linked to its
 * parent. Unknown elements and elements with no matching class are skipped. Clone reads a node
 * again into a fresh subtree under the same parent.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.IO;
using Dorderix.Xml;
using Xunit;

namespace GateWay.Tests.Nodes
{
    /// <summary>
    /// The loader fills the Tabs collection from the Tabs element.
    /// </summary>
    public class Root : BaseNode
    {
        public ObservableCollection<object> Tabs;
    }

    public class Tab : BaseNode, IName
    {
        /// <summary>
        /// Fields marked XmlMark(true) are the ones the test fills from an XML attribute.
        /// </summary>
        [XmlMark(true)]
        public string Name;
        public int Width;
        public bool Visible;
        public ObservableCollection<object> Items;
        public int AddedCount;
        string IName.Name { get { return Name; } set { Name = value; } }

        /// <summary>
        /// Records the list's size when the loader calls this hook. The first tab expects 1, so the
        /// hook runs after the tab is added.
        /// </summary>
        public override void AfterAddedToArray(IList list)
        {
            AddedCount = list.Count;
        }
    }

    public class Item : BaseNode
    {
        [XmlMark(true)]
        public string Name;
        public object CurValue;
    }

    public class BaseNodeTests
    {
        /// <summary>
        /// Width is in hex (0x20 = 32), Unknown has no field, NoSuchType has no class, and the
        /// second tab has no Items element.
        /// </summary>
        const string Xml = @"<Root>
  <Tabs>
    <Tab Name=""Basic"">
      <Width>0x20</Width>
      <Visible>true</Visible>
      <Unknown>ignored</Unknown>
      <Items><Item Name=""Exposure""><CurValue>12</CurValue></Item><NoSuchType/><Item Name=""Gain""/></Items>
    </Tab>
    <Tab Name=""Advanced""/>
  </Tabs>
</Root>";

        static Root Load()
        {
            string path = Path.Combine(Path.GetTempPath(), "gateway-basenode-test.xml");
            File.WriteAllText(path, Xml);
            // Element names resolve to classes in this namespace.
            BaseNode.defaultNameSpace = "GateWay.Tests.Nodes";
            Root root = new Root();
            root.loadXml(path, false);
            return root;
        }

        [Fact]
        public void InitFillsFieldsAndChildrenAndLinksParents()
        {
            Root root = Load();

            Assert.Equal(2, root.Tabs.Count);
            Tab basic = (Tab)root.Tabs[0];
            Assert.Equal("Basic", basic.Name);
            Assert.Equal(32, basic.Width);
            Assert.True(basic.Visible);
            Assert.Equal(1, basic.AddedCount);
            // NoSuchType is dropped, so Items holds 2 of the 3 children.
            Assert.Equal(2, basic.Items.Count);
            Item gain = (Item)basic.Items[1];
            Assert.Equal("Gain", gain.Name);
            // CurValue is an object field, so the text 12 stays a string.
            Assert.Equal("12", ((Item)basic.Items[0]).CurValue);
            // A collection with no element in the XML stays null rather than empty.
            Assert.Null(((Tab)root.Tabs[1]).Items);

            Assert.Same(basic, gain.GetParentNode());
            // GetParentNode(2) goes up two levels: Gain to Basic to Root.
            Assert.Same(root, gain.GetParentNode(2));
            Assert.Same(basic, gain.GetParentNode<Tab>());
            Assert.Same(root, gain.GetTopBaseNode());
        }

        [Fact]
        public void CloneReadsAFreshSubtreeUnderTheSameParent()
        {
            Root root = Load();
            Tab basic = (Tab)root.Tabs[0];
            // The namespace is cleared, yet Clone still builds Tab and Item objects, so here it
            // resolves the classes without defaultNameSpace.
            BaseNode.defaultNameSpace = "";

            Tab copy = basic.Clone<Tab>();

            Assert.NotSame(basic, copy);
            Assert.Equal("Basic", copy.Name);
            Assert.Equal(2, copy.Items.Count);
            Assert.NotSame(basic.Items, copy.Items);
            Assert.Same(copy, ((Item)copy.Items[0]).GetParentNode());
            // The clone's parent is the original tab's parent, Root.
            Assert.Same(root, copy.GetParentNode());
        }
    }
}
