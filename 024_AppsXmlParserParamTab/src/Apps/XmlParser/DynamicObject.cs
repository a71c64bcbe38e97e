namespace Apps.XmlParser
{
    /// <summary>
    /// A display object the user added to a module, rebuilt from the module's UserData
    /// ("DynamicObject" and "DynamicObject_name_[Child]") rather than read from its Display.xml.
    /// </summary>
    public class DynamicObject : Object
    {
        /// <summary>True while it is being rebuilt from UserData.</summary>
        public bool IsLoading { get; set; }
    }
}
