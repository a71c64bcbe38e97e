/*
 * Shows a fixed list of four users and one summary per role, with each role's permission count
 * taken from PermissionMatrix. Adding a user and resetting a password only change the in-memory
 * list or the status text. Both commands are enabled only if the current user held ManageUsers at
 * construction.
 */
using System.Collections.ObjectModel;
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Desktop.ViewModels;

public sealed class UsersViewModel : ObservableObject
{
    private readonly AuthenticatedUser _currentUser;
    private string _operationStatus = "角色权限采用白名单策略";

    public UsersViewModel(AuthenticatedUser currentUser)
    {
        _currentUser = currentUser;
        CanManage = currentUser.Permissions.Contains(Permission.ManageUsers);

        Users = new ObservableCollection<SystemUser>
        {
            new("operator", "操作员", UserRole.Operator, true, DateTimeOffset.Now.AddMinutes(-8)),
            new("technician", "调试员", UserRole.Technician, true, DateTimeOffset.Now.AddHours(-3)),
            new("engineer", "工艺工程师", UserRole.Engineer, true, DateTimeOffset.Now),
            new("admin", "系统管理员", UserRole.Administrator, true, DateTimeOffset.Now.AddDays(-1))
        };

        // Produces one summary per UserRole value, in enum declaration order.
        Roles = Enum.GetValues<UserRole>()
            .Select(role => new RolePermissionSummary(
                role,
                PermissionMatrix.For(role).Count,
                Describe(role)))
            .ToArray();

        AddUserCommand = new RelayCommand(AddUser, () => CanManage);
        ResetPasswordCommand = new RelayCommand(ResetPassword, () => CanManage);
    }

    public ObservableCollection<SystemUser> Users { get; }
    public IReadOnlyList<RolePermissionSummary> Roles { get; }
    public bool CanManage { get; }

    public string OperationStatus
    {
        get => _operationStatus;
        private set => SetProperty(ref _operationStatus, value);
    }

    public RelayCommand AddUserCommand { get; }
    public RelayCommand ResetPasswordCommand { get; }

    private void AddUser()
    {
        // The name comes from the current count, so with the four seeded users the first add gives
        // user05 and the next gives user06. The 00 format pads to two digits, and 100 or more
        // shows in full.
        var number = Users.Count + 1;
        // New accounts always get the Operator role, and their timestamp is
        // DateTimeOffset.MinValue instead of the current time.
        Users.Add(new SystemUser($"user{number:00}", "新用户", UserRole.Operator, true, DateTimeOffset.MinValue));
        OperationStatus = $"已创建待配置账户 user{number:00}";
    }

    private void ResetPassword()
    {
        // The status names the signed-in user, and no target account is selected.
        OperationStatus = $"密码重置请求已记录 · {_currentUser.DisplayName}";
    }

    /// <summary>
    /// The default arm covers Administrator and any role not listed above.
    /// </summary>
    private static string Describe(UserRole role) => role switch
    {
        UserRole.Operator => "自动运行、暂停、报警确认",
        UserRole.Technician => "增加手动调试、点位和诊断",
        UserRole.Engineer => "增加配方、通信和追溯导出",
        _ => "系统设置、账户与全部权限"
    };
}

public sealed record RolePermissionSummary(UserRole Role, int PermissionCount, string Description);
