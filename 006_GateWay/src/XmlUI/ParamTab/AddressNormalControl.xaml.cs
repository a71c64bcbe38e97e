/*
 * A user control bound to an AddressDataSet. On load it links the data set and its address grid
 * control in both directions and sets the item and address widths by UI language. Its full-screen
 * button moves that same grid control into a modal FullScreen window and, once the window closes,
 * puts it back into gridView.
 */
using GateWay.Xml.Controls;
using GateWay.XmlParser;
using GateWay.XmlParser.ParamTab;
using System.Windows;
using System.Windows.Controls;
using AddressDataSet = GateWay.XmlParser.ParamTab.AddressDataSet;
using Apps.Localization;


namespace GateWay.XmlUI.ParamTab
{
    /// <summary>
    /// AddressNormalControl.xaml 的交互逻辑
    /// </summary>
    public partial class AddressNormalControl : UserControl
    {
        private double CustomParamCHWidth = 650;
        private double CustomParamENWidth = 753;
        public AddressNormalControl()
        {
            InitializeComponent();
        }

        private void AddressNormalControl_Loaded(object sender, RoutedEventArgs e)
        {
            // If DataContext is not an AddressDataSet, nothing is linked and the widths stay
            // unset.
            if(DataContext is AddressDataSet ads)
            {
                curAddressGridControl.Owner = ads;
                ads.addressGrid = curAddressGridControl;
                ads.ItemWidthA = AppLocalizationService.GetLang("Language") == "English" ? CustomParamENWidth : CustomParamCHWidth;
                // English gives 753 and 745; any other language gives 650 and 642.
                ads.AddressWidthA = ads.ItemWidthA - 8;
            }
        }

        void m_btnFullScreen_Click(object sender, RoutedEventArgs e)
        {
            curAddressGridControl.isMax = true;
            FullScreen win = new FullScreen();
            win.DataContext = DataContext;
            // A WPF element can have only one parent, so the grid is detached here and detached
            // from the dialog again after ShowDialog returns, before being re-added.
            gridView.Children.Remove(curAddressGridControl);
            win.SetChild(curAddressGridControl);
            win.ShowDialog();
            win.RemoveChild();
            gridView.Children.Add(curAddressGridControl);
        }
    }
}
