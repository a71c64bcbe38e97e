using System.Linq;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// An item that edits a display object or one of its features (BridgeObjA): its first initer
    /// (BrigdgeSetter, OperationParams "object;feature") fetches that target, and the tab root binds
    /// it again by those names when the display list is rebuilt.
    /// </summary>
    public class BridgeItemBase : NameValueItem
    {
        /// <summary>Path from the item to the bridged value, for bindings made in code ("BridgeObjA.ValueA").</summary>
        public string BindingPath;
        private object bridgeObj;

        public string BindingPathA
        {
            get => BindingPath;
        }

        public object BridgeObjA
        {
            get => bridgeObj;
            set
            {
                if (bridgeObj != value)
                {
                    bridgeObj = value;
                    OnPropertyChanged("BridgeObjA");
                }
            }
        }

        public Setter BrigdgeSetter
        {
            get => Initers?.OfType<Setter>().FirstOrDefault();
        }
    }
}
