using System;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// A parameter's display name with its value before and after a write.
    /// </summary>
    public class ParamValueChangedEventArgs : EventArgs
    {
        public string ParamName { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
    }

    public delegate void ParamValueChangedEventHandler(object sender, ParamValueChangedEventArgs e);
}
