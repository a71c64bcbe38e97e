using System.ComponentModel;
using Dorderix.Xml;

namespace GateWay.Data
{
    /// <summary>A view model that tells its bindings when a property changed.</summary>
    public class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>An XML-mapped node that tells its bindings when a property changed.</summary>
    public class NotifyPropertyChangedBaseNode : BaseNode, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>The outcome of the last read or write of a parameter item.</summary>
    public enum ItemState
    {
        None,
        Normal,
        Error,
        Failed,
    }
}
