namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// A button of the tab root's bottom bar (BottomExcuteButtons): an item whose initers and
    /// triggers the root runs like the tabs' items.
    /// </summary>
    public class BottomCommand : NameValueItem
    {
    }
}
