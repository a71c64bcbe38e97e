/*
 * A user control that, when its tab control loads, selects the first tab whose generated container
 * is visible. Tabs that are hidden, collapsed or not yet generated are skipped, and the selection
 * is left unchanged when none qualifies.
 */
using System.Windows;
using System.Windows.Controls;
using Apps.Localization;

namespace GateWay.ParamTab
{
    /// <summary>
    /// ParamsTabControlPanal.xaml 的交互逻辑
    /// </summary>
    public partial class ParamsTabControlPanal : UserControl
    {
        

        public ParamsTabControlPanal()
        {
            InitializeComponent();
        }

        private void Tab_Loaded(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < tab.Items.Count; i++)
            {
                if (tab.ItemContainerGenerator.ContainerFromIndex(i) is TabItem ti && ti.Visibility == Visibility.Visible)
                {
                    tab.SelectedIndex = i;
                    break;
                }
            }
        }
    }
}
