/*
 * Named option with a visibility flag that bindings can observe. The name is fixed at
 * construction, and bIsVisible raises PropertyChanged only when its value actually changes.
 */
using System.ComponentModel;

namespace Apps.XmlParser.ParamTab
{
    public class OptionUnit : INotifyPropertyChanged
    {
        private string optionName = string.Empty;
        private bool isVisible = false;

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChangedEvent(string name)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// The initial visibility is set without raising any notification.
        /// </summary>
        public OptionUnit(string optionName, bool isVisible)
        {
            this.optionName = optionName;
            this.isVisible = isVisible;
        }

        public string strOptionName
        {
            get
            {
                return this.optionName;
            }
        }

        public bool bIsVisible
        {
            get
            {
                return this.isVisible;
            }

            set
            {
                if (this.isVisible != value)
                {
                    this.isVisible = value;
                    this.RaisePropertyChangedEvent("bIsVisible");
                }
            }
        }
    }
}
