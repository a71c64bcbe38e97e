using System.Windows.Input;
using Dravavik.Supervisor.Application;

namespace Dravavik.Supervisor.Desktop.ViewModels;

/// <summary>
/// ICommand over an async action. A failure is reported to the fault sink under the command's
/// operation name rather than escaping to the dispatcher. With ownsExecution the command is
/// disabled while its own run is in flight, so a second click cannot start another; without it the
/// view model keeps its own busy state. CanExecuteChanged fires on NotifyCanExecuteChanged.
/// </summary>
public sealed class AsyncRelayCommand(
    IApplicationFaultSink faultSink,
    string operation,
    Func<Task> execute,
    Func<bool>? canExecute = null,
    bool ownsExecution = false) : ICommand
{
    private bool _isExecuting;

    public event EventHandler? CanExecuteChanged;

    public bool CanExecute(object? parameter) => !(ownsExecution && _isExecuting) && (canExecute?.Invoke() ?? true);

    public async void Execute(object? parameter)
    {
        if (ownsExecution)
        {
            if (_isExecuting) return;
            SetExecuting(true);
        }
        try
        {
            await execute();
        }
        catch (Exception exception)
        {
            faultSink.Report(operation, exception);
        }
        finally
        {
            if (ownsExecution) SetExecuting(false);
        }
    }

    public void NotifyCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

    private void SetExecuting(bool value)
    {
        _isExecuting = value;
        NotifyCanExecuteChanged();
    }
}
