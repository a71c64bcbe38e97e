/*
 * Backs the sign-in form. SignInCommand passes the entered credentials to the authentication
 * service and raises LoginSucceeded with the returned user, or shows an error when none comes
 * back. IsBusy disables the command while an attempt is in flight.
 */
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Desktop.ViewModels;

public sealed class LoginViewModel : ObservableObject
{
    private readonly IAuthenticationService _authenticationService;
    private bool _isBusy;
    /// <summary>
    /// The user name field starts with this value; the password field starts empty.
    /// </summary>
    private string _userName = "engineer";
    private string _password = string.Empty;
    private string _errorMessage = string.Empty;

    public LoginViewModel(
        IAuthenticationService authenticationService,
        IApplicationFaultSink faultSink)
    {
        _authenticationService = authenticationService;
        SignInCommand = new AsyncRelayCommand(
            faultSink,
            "用户登录",
            SignInAsync,
            () => !IsBusy,
            ownsExecution: false);
    }

    /// <summary>
    /// Raised only for a non-null user.
    /// </summary>
    public event EventHandler<AuthenticatedUser>? LoginSucceeded;

    public string UserName
    {
        get => _userName;
        set => SetProperty(ref _userName, value);
    }

    public string Password
    {
        get => _password;
        set => SetProperty(ref _password, value);
    }

    public string ErrorMessage
    {
        get => _errorMessage;
        private set => SetProperty(ref _errorMessage, value);
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (SetProperty(ref _isBusy, value))
            {
                SignInCommand.NotifyCanExecuteChanged();
            }
        }
    }

    public AsyncRelayCommand SignInCommand { get; }

    private async Task SignInAsync()
    {
        // Set before the await so the command's can-execute turns false at once and a second click
        // cannot start another sign-in. The next line clears the previous attempt's error.
        IsBusy = true;
        ErrorMessage = string.Empty;
        try
        {
            var user = await _authenticationService.SignInAsync(UserName, Password);
            // A null result means rejected credentials: the message is shown, no event is raised,
            // and the finally block still resets IsBusy.
            if (user is null)
            {
                ErrorMessage = "账号或密码不正确";
                return;
            }
            LoginSucceeded?.Invoke(this, user);
        }
        finally
        {
            // Runs on success, on rejection, and when the service throws, in which case the
            // exception then leaves through the command.
            IsBusy = false;
        }
    }
}
