/*
 * A picker that lists the name of every VmProcedure module in the current solution, followed by an
 * "AllProcess" entry. Double-clicking a row stores its text in SelectedItem and closes the window
 * with DialogResult set to true.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FrontendUI.WPF.Helper;
using VM.Controls;
using VM.Core;

namespace FrontendUI.WPF.Editors
{
    /// <summary>
    /// CurProcessInfoEditorWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CurProcessInfoEditorWindow : BaseWindow
    {
        public CurProcessInfoEditorWindow()
        {
            InitializeComponent();
            this.listView.ItemsSource = GetAllProcessInfo();
        }

        public string SelectedItem { get; set; }


        private List<string> GetAllProcessInfo()
        {
            var collection = VmSolution.Instance.Modules.OfType<VmProcedure>().Select(s => s.Name).ToList();
            // Added after the procedures, so it always appears as the last row.
            collection.Add("AllProcess");
            return collection;
        }

        private void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click that selects no row leaves the window open.
            if (this.listView.SelectedItem == null)
                return;
            this.SelectedItem = this.listView.SelectedItem.ToString();
            this.DialogResult = true;
            this.Close();
        }
    }
}
