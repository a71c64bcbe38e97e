/*
 * Lays out a normal address panel. On load it sets the item and address widths of its
 * AddressDataSetA by language. Its full-screen button moves gridView out of plcAddress into a
 * modal FullScreen window, widens the first AddressGridControlA to 200, and after the window
 * closes puts gridView back and restores width 100.
 */
using GateWay.XmlParser.ParamTab;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace GateWay.XmlUI.ParamTab
{
    /// <summary>
    /// AddressNormalControlA.xaml 的交互逻辑
    /// </summary>
    public partial class AddressNormalControlA : UserControl
    {
        private readonly double CustomParamCHWidth = 650;
        private readonly double CustomParamENWidth = 753;

        public AddressNormalControlA()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// 若网格发生变化 在这里调整
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddressNormalControlA_Loaded(object sender, RoutedEventArgs e)
        {
            // Widths are set only when the DataContext is an AddressDataSetA; any other context is
            // left alone.
            AddressDataSetA data = this.DataContext as AddressDataSetA;
            if (data != null)
            {
                data.ItemWidthA = Apps.Localization.AppLocalizationService.GetLang("Language") == "English" ? CustomParamENWidth : CustomParamCHWidth;
                // For example, English gives 753 and then 753 - 8 = 745.
                data.AddressWidthA = data.ItemWidthA - 8;//减去Item的左右边距
            }
        }

        /// <summary>
        /// The steps must run in this order: a WPF element can have only one parent, so gridView is
        /// removed from plcAddress before SetChild. ShowDialog blocks until the window closes, and
        /// RemoveChild must release gridView before it is re-added. gridView.Children[0] is cast to
        /// AddressGridControlA.
        /// </summary>
        private void m_btnFullScren_Click(object sender, RoutedEventArgs e)
        {            
            (gridView.Children[0] as AddressGridControlA).AddressWidth = 200;
            Xml.Controls.FullScreen fullScreen = new Xml.Controls.FullScreen();
            fullScreen.DataContext = this.DataContext;
            plcAddress.Children.Remove(gridView);
            fullScreen.SetChild(gridView);
            fullScreen.ShowDialog();
            fullScreen.RemoveChild();
            plcAddress.Children.Add(gridView);
            (gridView.Children[0] as AddressGridControlA).AddressWidth = 100;
        }
    }
}
