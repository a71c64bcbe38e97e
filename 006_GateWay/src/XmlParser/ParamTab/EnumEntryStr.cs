/*
 * A string-valued choice entry with a display name, description and visibility flag. NameA,
 * IsVisibleA, NameSpaceA and ValueA raise PropertyChanged on every set, while the other setters
 * raise nothing. DisplayNameALang shows the localized text for DisplayName.
 */
using System.ComponentModel;
using Dorderix.Xml;
using Apps.Localization;

namespace GateWay.XmlParser.ParamTab
{
    public class EnumEntryStr : BaseNode, INotifyPropertyChanged
    {
        public string Description;
        public string DisplayName;
        public string Value;

        /// <summary>
        /// Entries start visible; IsVisibleA changes this and raises the change.
        /// </summary>
        public bool IsVisible=true;

        public event PropertyChangedEventHandler PropertyChanged;

        [XmlMark(true)]
        public string Name;
        [XmlMark(true)]
        public string NameSpace;
        public object ReservedProperty { get; set; }
        protected virtual void OnPropertyChanged(string proName)
        {
            if(PropertyChanged!=null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(proName));
            }
        }
        /// <summary>
        /// Unlike the notifying properties, replacing the list raises no change event.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<object> EnumEntrysA
        {
            get {  return EnumEntrys; }
            set
            {
                if (EnumEntrys != value)
                {
                    EnumEntrys = value;
                }
            }
        }
        public string NameA
        {
            get { return Name; }
            set { Name = value; OnPropertyChanged("NameA"); }
        }
        public bool IsVisibleA
        {
            get { return IsVisible; }
            set { IsVisible = value; OnPropertyChanged("IsVisibleA"); }
        }
        public string NameSpaceA
        {
            get { return NameSpace; }
            set { NameSpace = value; OnPropertyChanged("NameSpaceA"); }
        }
        public string DescriptionA
        {
            get { return Description; }
            set { Description = value; }
        }
        public string DisplayNameA
        {
            get { return DisplayName; }
            set { DisplayName = value; }
        }
        public string DisplayNameALang
        {
            // DisplayName serves as the localization key, and the raw text is shown when the
            // lookup returns null.
            get { return AppLocalizationService.GetLang(DisplayName) ?? DisplayName; }
        }
        public string ValueA
        {
            get { return Value; }
            set { Value = value; OnPropertyChanged("ValueA"); }
        }

        public System.Collections.ObjectModel.ObservableCollection<object> EnumEntrys;
        public override string ToString()
        {
            return DisplayName;
        }
    }
}
