using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Desktop.ViewModels;

/// <summary>
/// A page of the workspace: its title, the permission that offers it, and its view model; the main
/// window picks the view by the view model's type.
/// </summary>
public sealed record ShellPage(string Title, Permission Permission, object ViewModel);

/// <summary>
/// The main window's view model: navigation between the pages the user's permissions allow,
/// logout, and one notification line for recoverable faults and diagnostic alerts. Every page's
/// view model is kept, loaded and disposed with the shell, whether offered or not, so the PLC link
/// that the communication page keeps also serves a user who may not open that page.
/// </summary>
public sealed class ShellViewModel : ObservableObject, IDisposable
{
    private ShellPage? _selectedPage;
    private string _notification = string.Empty;

    public ShellViewModel(AuthenticatedUser user, IReadOnlyList<ShellPage> pages)
    {
        User = user;
        AllPages = pages;
        Pages = pages.Where(page => user.Permissions.Contains(page.Permission)).ToArray();
        foreach (var communication in AllPages.Select(page => page.ViewModel).OfType<CommunicationViewModel>())
        {
            communication.DiagnosticAlertChanged += OnDiagnosticAlertChanged;
        }
        LogoutCommand = new RelayCommand(() => LogoutRequested?.Invoke(this, EventArgs.Empty));
        SelectedPage = Pages.FirstOrDefault();
    }

    public event EventHandler? LogoutRequested;

    public AuthenticatedUser User { get; }
    public string UserText => $"{User.DisplayName} · {User.Role}";
    public IReadOnlyList<ShellPage> AllPages { get; }
    public IReadOnlyList<ShellPage> Pages { get; }

    public ShellPage? SelectedPage
    {
        get => _selectedPage;
        set => SetProperty(ref _selectedPage, value);
    }

    public string Notification
    {
        get => _notification;
        private set => SetProperty(ref _notification, value);
    }

    public RelayCommand LogoutCommand { get; }

    public void ReportRecoverableFault(ApplicationFault fault) =>
        Notification = $"{fault.Timestamp:HH:mm:ss} {fault.Operation}失败：{fault.Message}";

    public void Dispose()
    {
        foreach (var page in AllPages)
        {
            if (page.ViewModel is CommunicationViewModel communication) communication.DiagnosticAlertChanged -= OnDiagnosticAlertChanged;
            (page.ViewModel as IDisposable)?.Dispose();
        }
    }

    private void OnDiagnosticAlertChanged(object? sender, DiagnosticAlertEventArgs e) =>
        Notification = $"{DateTime.Now:HH:mm:ss} 诊断{(e.IsActive ? "报警" : "恢复")} {e.Diagnostic.Code} · {e.Diagnostic.Title}";
}
