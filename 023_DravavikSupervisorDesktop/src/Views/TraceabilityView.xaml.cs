namespace Dravavik.Supervisor.Desktop.Views;

using System.Windows.Controls;

/// <summary>
/// The view of TraceabilityViewModel, which MainWindow's data templates put in the shell.
/// </summary>
public partial class TraceabilityView : UserControl
{
    public TraceabilityView() => InitializeComponent();
}
