/*
 * Two ICommand implementations that wrap delegates for binding: Execute runs the action, and
 * CanExecute asks the optional check, treating a missing check as always allowed. Both forms
 * accept the add and remove of CanExecuteChanged but keep no handlers and never raise it, so a
 * bound control reads CanExecute again only when it asks on its own.
 */
using System;
using System.Windows.Input;

namespace Mvvm.Commands
{
    /// <summary>A command that runs an action, allowed while the optional check returns true.</summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action executeMethod;
        private readonly Func<bool> canExecuteMethod;

        public DelegateCommand(Action executeMethod) : this(executeMethod, null)
        {
        }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            // A null action throws here, so Execute never has to check it; the check alone may
            // stay null.
            this.executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            this.canExecuteMethod = canExecuteMethod;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return canExecuteMethod == null || canExecuteMethod();
        }

        public void Execute(object parameter)
        {
            executeMethod();
        }
    }

    /// <summary>
    /// A command whose action takes the command parameter, cast to T; a parameter of another type
    /// is passed as T's default.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> executeMethod;
        private readonly Func<T, bool> canExecuteMethod;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, null)
        {
        }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            this.executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            this.canExecuteMethod = canExecuteMethod;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            // For DelegateCommand<int>, both a string parameter and a null one reach the check as
            // 0.
            return canExecuteMethod == null || canExecuteMethod(parameter is T ? (T)parameter : default(T));
        }

        public void Execute(object parameter)
        {
            executeMethod(parameter is T ? (T)parameter : default(T));
        }
    }
}
