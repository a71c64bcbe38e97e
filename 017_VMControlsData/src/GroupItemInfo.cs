using Dorderix.Xml;

namespace VMControls.Data
{
    /// <summary>
    /// The menu group of a global tool item, read from its toolGroupItemInfo element: the group's
    /// name, and the item's place in the group (lower first).
    /// </summary>
    public class GroupItemInfo : BaseNode
    {
        public string groupName;
        public float priority;

        public float Priority
        {
            get { return priority; }
        }
    }
}
