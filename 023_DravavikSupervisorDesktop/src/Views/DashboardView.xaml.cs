namespace Dravavik.Supervisor.Desktop.Views;

using System.Windows.Controls;

/// <summary>
/// The view of DashboardViewModel, which MainWindow's data templates put in the shell.
/// </summary>
public partial class DashboardView : UserControl
{
    public DashboardView() => InitializeComponent();
}
