/*
 * Pairs a grid position with a WPF element and a display string. Only ShowValue raises
 * PropertyChanged, and only when its text actually changes; X, Y and ElementItem are plain
 * properties without change notifications.
 */
using System.ComponentModel;
using System.Windows;

namespace FrontendUI.WPF.Controls
{
    public class XYElementItem : INotifyPropertyChanged
    {
        public int X { get; set; }
        public int Y { get; set; }
        public FrameworkElement ElementItem { get; set; }
        private string _value;
        public string ShowValue
        {
            get
            {
                return _value;
            }

            set
            {
                if (_value == value)
                    return;
                _value = value;
                OnPropertyChanged("ShowValue");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
