/*
 * Four access modes for a module: input, output, both, or none.
 */
namespace Apps.XmlParser.ParamTab
{
    public enum ModuleAccess
    {
        InputOnly,
        OutputOnly,
        InputOutput,
        None
    }
}
