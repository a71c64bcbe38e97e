namespace Dravavik.Supervisor.Desktop.Views;

using System.Windows.Controls;

/// <summary>
/// The view of VisionWorkbenchViewModel, which MainWindow's data templates put in the shell.
/// </summary>
public partial class VisionWorkbenchView : UserControl
{
    public VisionWorkbenchView() => InitializeComponent();
}
