namespace GateWayFramework
{
    using Apps.Localization;
    using Dorderix.Xml;
    using GateWay.Data;
    using System.Collections.ObjectModel;

    /// <summary>
    /// 菜单项数据: one entry of the title menu read from MenuItems.xml. The name attribute is the
    /// text key, isEnabled (true when left out) whether a click runs it, and the items element holds
    /// the sub-entries, e.g.
    /// &lt;TitleMenueItemData name="Lang_File"&gt;&lt;items&gt;&lt;TitleMenueItemData name="Lang_New"&gt;...
    /// </summary>
    public class MenueItemData : NotifyPropertyChangedBaseNode
    {
        [XmlMark(true)]
        public string name;

        [XmlMark(true)]
        public bool isEnabled = true;

        public ObservableCollection<MenueItemData> items = new ObservableCollection<MenueItemData>();

        /// <summary>
        /// The text in the current language; a language switch reloads the menu, so it is read anew.
        /// </summary>
        public string Name
        {
            get { return AppLocalizationService.GetLang(this.name); }
        }

        public bool IsEnabled
        {
            get { return this.isEnabled; }
            set
            {
                if (this.isEnabled != value)
                {
                    this.isEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }
        }

        public ObservableCollection<MenueItemData> Items
        {
            get { return this.items; }
        }
    }
}
