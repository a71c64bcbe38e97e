/*
 * Code-behind for a BaseWindow whose layout comes from XAML; the constructor only loads the
 * component.
 */
using Apps.Log;
using System.Windows;
using System.Windows.Controls;
using VM.Controls;

namespace Apps.XmlUI.ParamTabControl
{
    /// <summary>
    /// PreLoadPage.xaml 的交互逻辑
    /// </summary>
    public partial class PreLoadPage : BaseWindow
    {
        public PreLoadPage()
        {
            InitializeComponent();
        }      
    }
}
