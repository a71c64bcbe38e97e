/*
 * Code-behind class for a resource dictionary; its constructor is empty and calls no
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Apps.XmlUI.ParamTabControl
{
    /// <summary>
    /// SliderArrangeDictionary.xaml 的交互逻辑
    /// </summary>
    public partial class SliderArrangeDictionary : ResourceDictionary
    {
        public SliderArrangeDictionary()
        {
        }
    }
}
