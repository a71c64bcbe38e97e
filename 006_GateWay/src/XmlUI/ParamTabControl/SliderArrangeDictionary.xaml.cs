/*
 * Code-behind for a XAML resource dictionary; its constructor does no work.
 */
namespace GateWay.XmlUI.ParamTabControl
{
    using System.Windows;
    using System.Windows.Controls;


    public partial class SliderArrangeDictionary : ResourceDictionary, System.Windows.Markup.IComponentConnector
    {
        public SliderArrangeDictionary()
        {
        }
    }
}
