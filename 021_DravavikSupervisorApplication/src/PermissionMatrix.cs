/*
 * Maps each user role to a fixed permission set, built once in a static dictionary, and answers
 * lookups against it.
 */
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Application;

public static class PermissionMatrix
{
    /// <summary>
    /// Operator is a subset of Technician. Engineer and Administrator both receive every declared
    /// Permission value, so any value added to the enum is granted to them too.
    /// </summary>
    private static readonly IReadOnlyDictionary<UserRole,IReadOnlySet<Permission>> Matrix=new Dictionary<UserRole,IReadOnlySet<Permission>>
    {
        [UserRole.Operator]=Set(
            Permission.ViewDashboard,
            Permission.RunAutomatic,
            Permission.PauseAutomatic,
            Permission.AcknowledgeAlarm),
        [UserRole.Technician]=Set(
            Permission.ViewDashboard,
            Permission.RunAutomatic,
            Permission.PauseAutomatic,
            Permission.AcknowledgeAlarm,
            Permission.ManualControl,
            Permission.EditPositions,
            Permission.ViewDiagnostics),
        [UserRole.Engineer]=Set(Enum.GetValues<Permission>()),
        [UserRole.Administrator]=Set(Enum.GetValues<Permission>())
    };

    /// <summary>
    /// Dictionary indexing throws KeyNotFoundException for a role that has no entry, rather than
    /// returning an empty set.
    /// </summary>
    public static IReadOnlySet<Permission> For(UserRole role)=>Matrix[role];
    public static bool Allows(UserRole role,Permission permission)=>Matrix[role].Contains(permission);

    /// <summary>
    /// ToHashSet collapses duplicate permissions, so listing one twice has no effect.
    /// </summary>
    private static IReadOnlySet<Permission> Set(params Permission[] permissions)=>permissions.ToHashSet();
}
