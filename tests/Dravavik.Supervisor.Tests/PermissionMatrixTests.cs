using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Tests;

public sealed class PermissionMatrixTests
{
    private static readonly Permission[] OperatorPermissions =
        [Permission.ViewDashboard, Permission.RunAutomatic, Permission.PauseAutomatic, Permission.AcknowledgeAlarm];
    private static readonly Permission[] TechnicianPermissions =
        [.. OperatorPermissions, Permission.ManualControl, Permission.EditPositions, Permission.ViewDiagnostics];
    private static readonly Permission[] EngineerPermissions =
        [.. TechnicianPermissions, Permission.EditRecipes, Permission.EditCommunication, Permission.ExportTraceability];

    [Fact]
    public void Every_role_gets_the_permissions_its_description_names()
    {
        Assert.All(Enum.GetValues<UserRole>(), role => Assert.NotEmpty(PermissionMatrix.For(role)));
        Assert.True(PermissionMatrix.For(UserRole.Operator).SetEquals(OperatorPermissions));
        Assert.True(PermissionMatrix.For(UserRole.Technician).SetEquals(TechnicianPermissions));
        Assert.True(PermissionMatrix.For(UserRole.Engineer).SetEquals(EngineerPermissions));
        Assert.True(PermissionMatrix.For(UserRole.Administrator).SetEquals(Enum.GetValues<Permission>()));
        Assert.False(PermissionMatrix.Allows(UserRole.Engineer, Permission.ManageUsers));
        Assert.True(PermissionMatrix.Allows(UserRole.Administrator, Permission.EditSystemSettings));
    }
}
