/*
 * Turns a signed-in user into a MainWorkspace: Create builds the full page list, ShellViewModel
 * filters it by the user's permissions, and a new MainWindow is bound to that shell. Each call
 * makes fresh view models, so two users never share page state.
 */
using Dravavik.Supervisor.Desktop.ViewModels;
using Dravavik.Supervisor.Domain;
using Microsoft.Extensions.DependencyInjection;

namespace Dravavik.Supervisor.Desktop.Services;

public interface IMainWorkspaceFactory
{
    MainWorkspace Create(AuthenticatedUser user);
}

/// <summary>
/// Builds one signed-in user's workspace: every page's view model, made from the host's services
/// plus the user where its constructor takes one, the shell over them, and the main window.
/// </summary>
public sealed class MainWorkspaceFactory(IServiceProvider services) : IMainWorkspaceFactory
{
    public MainWorkspace Create(AuthenticatedUser user)
    {
        // The list order is the navigation order, and the shell opens on the first page the user's
        // permissions allow.
        var shell = new ShellViewModel(user,
        [
            new("生产总览", Permission.ViewDashboard, Create<DashboardViewModel>(user)),
            new("业务流程", Permission.ViewDashboard, Create<BusinessFlowViewModel>()),
            new("通讯诊断", Permission.ViewDiagnostics, Create<CommunicationViewModel>(user)),
            new("手动调试", Permission.ManualControl, Create<ManualControlViewModel>(user)),
            new("配方管理", Permission.ViewDashboard, Create<RecipesViewModel>(user)),
            new("追溯查询", Permission.ViewDashboard, Create<TraceabilityViewModel>(user)),
            new("视觉配置", Permission.ViewDiagnostics, Create<VisionSettingsViewModel>(user)),
            new("视觉调试", Permission.EditRecipes, Create<VisionWorkbenchViewModel>()),
            new("系统设置", Permission.EditCommunication, Create<SettingsViewModel>(user)),
            new("用户权限", Permission.ManageUsers, Create<UsersViewModel>(user)),
        ]);
        return new MainWorkspace(new MainWindow { DataContext = shell }, shell);
    }

    /// <summary>
    /// ActivatorUtilities takes each constructor parameter from the explicit arguments where the
    /// type matches, or from the service provider otherwise. BusinessFlowViewModel and
    /// VisionWorkbenchViewModel are given no user.
    /// </summary>
    private T Create<T>(params object[] arguments) => ActivatorUtilities.CreateInstance<T>(services, arguments);
}
