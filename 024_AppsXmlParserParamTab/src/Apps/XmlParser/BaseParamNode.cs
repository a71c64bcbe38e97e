/*
 * Keeps a parameter node's XML-read name for binding: NameA writes the field and raises
 * PropertyChanged only when the text differs, while the explicit IName.Name reads and writes the
 * same field without any notification.
 */
using System.ComponentModel;
using Apps.Interface;
using Dorderix.Xml;

namespace Apps.XmlParser
{
    /// <summary>
    /// A node of a module's display parameters: a name read from XML and change notification.
    /// </summary>
    public class BaseParamNode : BaseNode, INotifyPropertyChanged, IName
    {
        [XmlMark(true)]
        public string Name;

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        string IName.Name
        {
            get => Name;
            set => Name = value;
        }

        public virtual string NameA
        {
            get => Name;
            set
            {
                // Setting the same text again returns here, so bindings see no change event.
                if (Name != value)
                {
                    Name = value;
                    OnPropertyChanged("NameA");
                }
            }
        }
    }
}
