using System.Windows;
using Dravavik.Supervisor.Desktop.ViewModels;

namespace Dravavik.Supervisor.Desktop.Services;

/// <summary>
/// One signed-in user's main window and shell. App shows the window, starts InitializeAsync without
/// awaiting it, and disposes the workspace when the window closes.
/// </summary>
public sealed class MainWorkspace(Window window, ShellViewModel shell) : IDisposable
{
    private bool _disposed;

    public Window Window { get; } = window;
    public ShellViewModel Shell { get; } = shell;

    /// <summary>
    /// Loads the pages one after another. A failed page does not stop the others; the failures are
    /// thrown together at the end for App to warn about.
    /// </summary>
    public async Task InitializeAsync()
    {
        List<Exception> failures = [];
        foreach (var page in Shell.AllPages.Select(page => page.ViewModel).OfType<IAsyncInitializable>())
        {
            // A logout during the load has disposed the pages, so the rest are not started.
            if (_disposed) return;
            try
            {
                await page.InitializeAsync();
            }
            catch (Exception exception)
            {
                if (page is VisionWorkbenchViewModel workbench) workbench.ReportConfigurationLoadFailure(exception);
                failures.Add(exception);
            }
        }
        if (failures.Count > 0) throw new AggregateException(failures);
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        Shell.Dispose();
    }
}
