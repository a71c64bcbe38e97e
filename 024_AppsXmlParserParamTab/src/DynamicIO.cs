/*
 * Wraps a module IO (IoDataSource) as a list item: name, visibility and result display go to the
 * IO when one is set, and fall back to the item's own members when none is. The type name comes
 * only from the IO, and OutputEnabled is false without one. CheckEnabled mirrors OutputEnabled as
 * a nullable check state for output trees. OnPropertyChangedParentTree passes change notices up
 * the ParentTree chain.
 */
namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// A module IO shown as an item: in the dynamic IO lists (name, type, display index, whether
    /// it may be deleted) and in output trees (whether its result is shown).
    /// </summary>
    public class DynamicIO : NameValueItem, IOutputTree
    {
        /// <summary>Set while more results are shown than allowed: showing another is refused.</summary>
        public static bool overRun;

        private VM.Core.VmIO ioDataSource;
        private string index;
        private bool canDelete;

        public VM.Core.VmIO IoDataSource
        {
            get => ioDataSource;
            set
            {
                ioDataSource = value;
                OnPropertyChanged("IoDataSource");
            }
        }

        public override string NameA
        {
            // Without an IO the item's own Name is shown; the setter writes the IO's name first,
            // then the item's own.
            get => IoDataSource?.Name ?? Name;
            set
            {
                if (IoDataSource != null)
                {
                    IoDataSource.Name = value;
                }
                base.NameA = value;
            }
        }

        public override bool CustomVisibleA
        {
            get => IoDataSource?.CustomVisibleA ?? CustomVisible;
            set
            {
                if (IoDataSource != null)
                {
                    IoDataSource.CustomVisibleA = value;
                }
                base.CustomVisibleA = value;
            }
        }

        public string ValueTypeA
        {
            get => IoDataSource?.TypeName;
        }

        public string IndexA
        {
            get => index;
            set
            {
                index = value;
                OnPropertyChanged("IndexA");
            }
        }

        public bool CanDeleteA
        {
            get => canDelete;
            set
            {
                canDelete = value;
                OnPropertyChanged("CanDeleteA");
            }
        }

        public IOutputTree ParentTree { get; set; }

        public bool OutputEnabled
        {
            get => IoDataSource?.IsResultShow ?? false;
            set
            {
                // Writes and notifies only on a real change; without an IO the value is dropped
                // and OutputEnabled stays false.
                if (IoDataSource != null && IoDataSource.IsResultShow != value)
                {
                    IoDataSource.IsResultShow = value;
                    OnPropertyChanged("OutputEnabled");
                    // CheckEnabled is derived from OutputEnabled, so its bindings must be told as
                    // well.
                    OnPropertyChanged("CheckEnabled");
                }
            }
        }

        public bool? CheckEnabled
        {
            get => OutputEnabled;
            // Null and false both turn output off; only true turns it on.
            set => OutputEnabled = value == true;
        }

        public void OnPropertyChangedParentTree(string name)
        {
            // Notifies the parent, then recurses, so each ancestor up the chain gets the same
            // name.
            ParentTree?.OnPropertyChanged(name);
            ParentTree?.OnPropertyChangedParentTree(name);
        }
    }
}
