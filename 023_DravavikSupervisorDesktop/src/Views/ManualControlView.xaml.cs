namespace Dravavik.Supervisor.Desktop.Views;

using System.Windows.Controls;

/// <summary>
/// The view of ManualControlViewModel, which MainWindow's data templates put in the shell.
/// </summary>
public partial class ManualControlView : UserControl
{
    public ManualControlView() => InitializeComponent();
}
