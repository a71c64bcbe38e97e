namespace Dravavik.Supervisor.Desktop.Views;

using System.Windows.Controls;

/// <summary>
/// The view of RecipesViewModel, which MainWindow's data templates put in the shell.
/// </summary>
public partial class RecipesView : UserControl
{
    public RecipesView() => InitializeComponent();
}
