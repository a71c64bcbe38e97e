namespace Dravavik.Supervisor.Desktop.ViewModels;

/// <summary>
/// A page whose first load is awaited after the main window is shown (MainWorkspace.InitializeAsync).
/// </summary>
public interface IAsyncInitializable
{
    Task InitializeAsync();
}
