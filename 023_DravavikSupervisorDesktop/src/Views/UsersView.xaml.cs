namespace Dravavik.Supervisor.Desktop.Views;

using System.Windows.Controls;

/// <summary>
/// The view of UsersViewModel, which MainWindow's data templates put in the shell.
/// </summary>
public partial class UsersView : UserControl
{
    public UsersView() => InitializeComponent();
}
