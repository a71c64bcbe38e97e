using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Apps.XmlParser.ParamTab;

namespace Apps.XmlUI.ParamTab
{
    /// <summary>
    /// The view of a list of rows added at run time (an AddList as DataContext): the grid DG shows
    /// its rows (EnumEntrysA), a column per header (HeadersA), the cell of column i being the row's
    /// i-th item in its parameter view, and a row number at the head of each row.
    /// </summary>
    public class AddListControlBase : UserControl
    {
        private DataGrid dataGrid;

        public AddListControlBase()
        {
            DataContextChanged += (sender, e) => SetColumns();
        }

        public DataGrid DG
        {
            get { return dataGrid; }
            set
            {
                dataGrid = value;
                dataGrid.AutoGenerateColumns = false;
                dataGrid.CanUserAddRows = false;
                dataGrid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("EnumEntrysA"));
                SetColumns();
            }
        }

        private void SetColumns()
        {
            if (dataGrid == null)
                return;
            dataGrid.Columns.Clear();
            var headers = (DataContext as AddList)?.HeadersA;
            if (headers == null)
                return;
            for (int i = 0; i < headers.Count; i++)
            {
                var cell = new FrameworkElementFactory(typeof(ParamUserControl));
                cell.SetBinding(DataContextProperty, new Binding(string.Format("EnumEntrysA[{0}]", i)));
                dataGrid.Columns.Add(new DataGridTemplateColumn
                {
                    Header = headers[i].DisplayNameA,
                    Width = headers[i].WidthA,
                    CellTemplate = new DataTemplate { VisualTree = cell }
                });
            }
        }

        protected void dg_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = e.Row.GetIndex() + 1;
        }

        /// <summary>A row taken out renumbers those still shown.</summary>
        protected void dg_UnloadingRow(object sender, DataGridRowEventArgs e)
        {
            foreach (var item in dataGrid.Items)
            {
                if (dataGrid.ItemContainerGenerator.ContainerFromItem(item) is DataGridRow row && row != e.Row)
                    row.Header = row.GetIndex() + 1;
            }
        }
    }
}
