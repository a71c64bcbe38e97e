/*
 * Immutable positional records: a signed-in user with role and permission set, and a snapshot of a
 * device's connection.
 */
namespace Dravavik.Supervisor.Domain;

public sealed record AuthenticatedUser(
    string UserName,
    string DisplayName,
    UserRole Role,
    IReadOnlySet<Permission> Permissions);

public sealed record DeviceStatus(
    DeviceKind Kind,
    string Name,
    string Protocol,
    string Endpoint,
    ConnectionState State,
    string Detail,
    DateTimeOffset LastSeen);
