/*
 * Immutable user account with a role, an enabled flag and the last login time.
 */
namespace Dravavik.Supervisor.Domain;

public sealed record SystemUser(
    string UserName,
    string DisplayName,
    UserRole Role,
    bool IsEnabled,
    DateTimeOffset LastLogin);
