/*
 * Code-behind for a ConfirmBaseWindow dialog whose content comes from XAML; DynamicRunParamButton
 * shows it modally.
 */
using Apps.PcUI.Common;
using System.Windows;
using System.Windows.Controls;

namespace Apps.XmlUI.ParamTabControl.DisplayForGroupControl
{
    /// <summary>
    /// DynamicRunParamDisplayWin.xaml 的交互逻辑
    /// </summary>
    public partial class DynamicRunParamDisplayWin : ConfirmBaseWindow
    {
        public DynamicRunParamDisplayWin()
        {
            InitializeComponent();
        }
    }
}
