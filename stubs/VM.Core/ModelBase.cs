// Stand-in for the vision platform's VM.Core.ModelBase: a platform object that reports its
// property changes.
using System.ComponentModel;

namespace VM.Core
{
    public class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
