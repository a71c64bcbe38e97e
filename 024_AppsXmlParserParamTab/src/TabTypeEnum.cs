namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// Tab.TabType as XML gives it, by number: 0 List, 1 Panal, 2 Processing (whose items cannot
    /// be subscribed).
    /// </summary>
    public enum TabTypeEnum
    {
        List, Panal, Processing
    }
}
