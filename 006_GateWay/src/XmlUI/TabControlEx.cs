using System.Windows.Controls;

namespace GateWay.XmlUI
{
    /// <summary>
    /// The tab control of the parameter windows (ParamsTabControl, ParamsTabControlPanal); they use
    /// only what TabControl has.
    /// </summary>
    public class TabControlEx : TabControl
    {
    }
}
