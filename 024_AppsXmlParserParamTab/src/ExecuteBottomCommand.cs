namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// A bottom-bar button that runs the module (once or continuously, by its subclass).
    /// </summary>
    public class ExecuteBottomCommand : BottomCommand
    {
    }
}
