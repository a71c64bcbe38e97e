using Dorderix.Xml;

namespace Apps.XmlParser
{
    /// <summary>
    /// One input or output of a module as its parameter files describe it: a name and a value type
    /// (the IO that AddIO makes for it is a leaf of that type).
    /// </summary>
    public class Filter : FilterBase
    {
        [XmlMark(true)]
        public string ValueType;
        [XmlMark(true)]
        public bool IsForce;

        public string ValueTypeA
        {
            get => ValueType;
            set
            {
                ValueType = value;
                OnPropertyChanged("ValueTypeA");
            }
        }

        public bool IsForceA
        {
            get => IsForce;
            set
            {
                IsForce = value;
                OnPropertyChanged("IsForceA");
            }
        }

        /// <summary>The index text of the output it was last bound to.</summary>
        public string RelativeIndexStringName { get; set; }
    }
}
