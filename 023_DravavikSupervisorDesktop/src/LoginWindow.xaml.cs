/*
 * Login dialog shown modally by App.ShowLogin: it keeps the PasswordBox and the view model's
 * Password in step and, when the view model raises LoginSucceeded, stores the user and sets
 * DialogResult to true, which ends ShowDialog.
 */
namespace Dravavik.Supervisor.Desktop;

using System.Windows;
using System.Windows.Input;
using Dravavik.Supervisor.Desktop.ViewModels;
using Dravavik.Supervisor.Domain;

public partial class LoginWindow : Window
{
    private readonly LoginViewModel _viewModel;

    public LoginWindow(LoginViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = viewModel;
        // PasswordBox.Password cannot be data-bound, so it is seeded here and copied back in
        // OnPasswordChanged.
        PasswordInput.Password = viewModel.Password;
        viewModel.LoginSucceeded += OnLoginSucceeded;
    }

    public AuthenticatedUser? AuthenticatedUser { get; private set; }

    private void OnLoginSucceeded(object? sender, AuthenticatedUser user)
    {
        AuthenticatedUser = user;
        // Setting DialogResult closes the modal window, and ShowDialog returns true.
        DialogResult = true;
    }

    private void OnPasswordChanged(object sender, RoutedEventArgs e) => _viewModel.Password = PasswordInput.Password;
    /// <summary>
    /// Enter signs in only when the command currently allows it.
    /// </summary>
    private void OnKeyDown(object sender, KeyEventArgs e) { if (e.Key == Key.Enter && _viewModel.SignInCommand.CanExecute(null)) _viewModel.SignInCommand.Execute(null); }
    private void OnDragWindow(object sender, MouseButtonEventArgs e) { if (e.LeftButton == MouseButtonState.Pressed) DragMove(); }
    /// <summary>
    /// Marks the mouse event handled so handlers further along its route do not act on it.
    /// </summary>
    private void OnIgnoreDrag(object sender, MouseButtonEventArgs e) => e.Handled = true;
    private void OnClose(object sender, RoutedEventArgs e) => Close();
}
