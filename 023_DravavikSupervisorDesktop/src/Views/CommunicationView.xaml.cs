namespace Dravavik.Supervisor.Desktop.Views;

using System.Windows.Controls;

/// <summary>
/// The view of CommunicationViewModel, which MainWindow's data templates put in the shell.
/// </summary>
public partial class CommunicationView : UserControl
{
    public CommunicationView() => InitializeComponent();
}
