namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// A node whose property change can be raised from outside, as a child raises it on its parent.
    /// </summary>
    public interface IPropertyChanged
    {
        void OnPropertyChanged(string name);
    }
}
