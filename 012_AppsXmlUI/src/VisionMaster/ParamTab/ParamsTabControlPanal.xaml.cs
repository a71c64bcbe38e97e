/*
 * Code-behind for a tab panel that, once loaded, selects the first tab whose container is visible.
 */
using System.Windows;
using System.Windows.Controls;

namespace VisionMaster.ParamTab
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
                // Items whose container is not generated yet return null and are skipped, as are
                // hidden tabs; if none qualifies, the selection stays as it was.
                TabItem item = tab.ItemContainerGenerator.ContainerFromIndex(i) as TabItem;
                if (item != null && item.Visibility == Visibility.Visible)
                {
                    tab.SelectedIndex = i;
                    break;
                }
            }
        }
    }
}
