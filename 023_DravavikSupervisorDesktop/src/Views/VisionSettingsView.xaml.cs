namespace Dravavik.Supervisor.Desktop.Views;

using System.Windows.Controls;

/// <summary>
/// The view of VisionSettingsViewModel, which MainWindow's data templates put in the shell.
/// </summary>
public partial class VisionSettingsView : UserControl
{
    public VisionSettingsView() => InitializeComponent();
}
