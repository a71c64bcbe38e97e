namespace Dravavik.Supervisor.Desktop;

using System.Windows;

/// <summary>
/// The shell window; MainWorkspaceFactory sets its DataContext to the user's ShellViewModel.
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow() => InitializeComponent();
}
