namespace Dravavik.Supervisor.Desktop.Views;

using System.Windows.Controls;

/// <summary>
/// The view of BusinessFlowViewModel, which MainWindow's data templates put in the shell.
/// </summary>
public partial class BusinessFlowView : UserControl
{
    public BusinessFlowView() => InitializeComponent();
}
