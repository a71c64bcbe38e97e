/*
 * OpenDialog variant that clears the dialog content after each close, so every click creates a new
 * instance.
 */
namespace Apps.XmlParser.ParamTab
{
    public class OpenDialogF : OpenDialog
    {
        protected override void DeInite()
        {
            CurValueA = null;
        }
    }
}
