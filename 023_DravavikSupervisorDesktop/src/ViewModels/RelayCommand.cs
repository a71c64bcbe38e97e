/*
 * Adapts delegates to ICommand. A missing predicate means CanExecute is true, and
 * CanExecuteChanged fires only when NotifyCanExecuteChanged is called.
 */
using System;
using System.Windows.Input;

namespace Dravavik.Supervisor.Desktop.ViewModels;

public sealed class RelayCommand(Action<object?> execute, Func<object?, bool>? canExecute = null) : ICommand
{
    private readonly Action<object?> _execute = execute;
    private readonly Func<object?, bool>? _canExecute = canExecute;
    /// <summary>
    /// Parameterless overload whose delegates ignore the command parameter.
    /// </summary>
    public RelayCommand(Action execute, Func<bool>? canExecute = null)
        : this(_ => execute(), canExecute is null ? null : _ => canExecute()) { }
    public event EventHandler? CanExecuteChanged;
    public bool CanExecute(object? parameter) => _canExecute?.Invoke(parameter) ?? true;
    public void Execute(object? parameter) => _execute(parameter);
    public void NotifyCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}
