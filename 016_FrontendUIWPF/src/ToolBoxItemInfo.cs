using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace FrontendUI.WPF
{
    /// <summary>
    /// A control type the toolbox offers, as Config/toolboxcontrol2.xml lists it: the type's full
    /// name and the full name of its assembly. The toolbox finds the type among the loaded
    /// assemblies and marks the one chosen.
    /// </summary>
    public class ToolBoxItemInfo : INotifyPropertyChanged
    {
        private bool _isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public string TypeName { get; set; }

        public string Assembly { get; set; }

        [XmlIgnore]
        public Type Type { get; set; }

        [XmlIgnore]
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
                }
            }
        }
    }
}
