/*
 * Checks PermissionMatrix.For for each UserRole. Operators get four dashboard, run, pause and
 * alarm permissions. Technicians add manual control, position editing and diagnostics. Engineers
 * and administrators get every Permission value.
 */
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Tests;

public sealed class PermissionMatrixTests
{
    private static readonly Permission[] OperatorPermissions =
        [Permission.ViewDashboard, Permission.RunAutomatic, Permission.PauseAutomatic, Permission.AcknowledgeAlarm];
    /// <summary>
    /// The technician set is the operator set plus three more, spread in with a collection
    /// expression.
    /// </summary>
    private static readonly Permission[] TechnicianPermissions =
        [.. OperatorPermissions, Permission.ManualControl, Permission.EditPositions, Permission.ViewDiagnostics];

    [Fact]
    public void Every_role_gets_its_permissions_and_the_engineer_may_save_system_settings()
    {
        Assert.All(Enum.GetValues<UserRole>(), role => Assert.NotEmpty(PermissionMatrix.For(role)));
        Assert.True(PermissionMatrix.For(UserRole.Operator).SetEquals(OperatorPermissions));
        Assert.True(PermissionMatrix.For(UserRole.Technician).SetEquals(TechnicianPermissions));
        // SetEquals ignores order and duplicates, so these checks prove exact set contents,
        // including that an engineer holds every permission.
        Assert.True(PermissionMatrix.For(UserRole.Engineer).SetEquals(Enum.GetValues<Permission>()));
        Assert.True(PermissionMatrix.For(UserRole.Administrator).SetEquals(Enum.GetValues<Permission>()));
    }
}
