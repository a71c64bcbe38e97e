/*
 * A ContentControl that only loads its XAML-defined content and adds no logic.
 */
using GateWay.XmlParser.ParamTab;
using System.Windows.Controls;

namespace GateWay.XmlUI
{
    /// <summary>
    /// ParamUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class ParamUserControl : ContentControl
    {
        public ParamUserControl()
        {
            InitializeComponent();
        }

    }
}
