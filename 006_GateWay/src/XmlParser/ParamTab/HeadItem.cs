/*
 * Describes one table column header: width, display text, the name to bind and the element type,
 * all held as strings. Each A-suffixed setter raises PropertyChanged even when the value is
 * unchanged, while EnumEntrysA raises it only for a new collection. ToString shows the display
 * name.
 */
using System.ComponentModel;
using Dorderix.Xml;

namespace GateWay.XmlParser.ParamTab
{
    public class HeadItem : BaseNode, INotifyPropertyChanged
    {
        /// <summary>
        /// Kept as text exactly as given; no parsing is done here.
        /// </summary>
        public string Width;
        public string DisplayName;
        public string BindName;
        public string ElementType;

        #region INotifyPropertyChanged Members
        /// <summary>
        /// Public, so code outside the class can raise change events for any property name.
        /// </summary>
        public virtual void OnPropertyChanged(string proName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(proName));
            }
        }
        #endregion


        public string WidthA
        {
            get { return Width; }
            set { Width = value; OnPropertyChanged("WidthA"); }
        }
        public string DisplayNameA
        {
            get { return DisplayName; }
            set { DisplayName = value; OnPropertyChanged("DisplayNameA"); }
        }
        public string BindNameA
        {
            get { return BindName; }
            set { BindName = value; OnPropertyChanged("BindNameA"); }
        }
        public string ElementTypeA
        {
            get { return ElementType; }
            set { ElementType = value; OnPropertyChanged("ElementTypeA"); }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public System.Collections.ObjectModel.ObservableCollection<object> EnumEntrys;

        public virtual System.Collections.ObjectModel.ObservableCollection<object> EnumEntrysA
        {
            get { return EnumEntrys; }
            set
            {
                if (EnumEntrys != value)
                {
                    EnumEntrys = value;
                    OnPropertyChanged("EnumEntrysA");
                }
            }
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
