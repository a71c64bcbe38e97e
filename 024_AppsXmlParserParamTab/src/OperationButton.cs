/*
 * A NameValueItem that stores the name of a click method. ClickMethodA wraps that field for
 * binding and notifies listeners only when a different name is assigned.
 */
using Dorderix.Xml;

namespace Apps.XmlParser.ParamTab
{
    public class OperationButton : NameValueItem
    {
        public string ClickMethod;
        public string ClickMethodA
        {
            get
            {
                return ClickMethod;
            }
            set
            {
                if (ClickMethod != value)
                {
                    ClickMethod = value;
                    OnPropertyChanged("ClickMethodA");
                }
            }
        }
    }
}
