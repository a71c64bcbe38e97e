/*
 * Signs in against a fixed in-memory table of four demo accounts keyed by user name. It returns an
 * AuthenticatedUser carrying the account's display name, role and the permissions PermissionMatrix
 * gives that role, or null when the name is unknown or the password differs.
 */
using System.Collections.Generic;
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Simulation;

/// <summary>演示账号认证。</summary>
public sealed class DemoAuthenticationService : IAuthenticationService
{
    /// <summary>
    /// Keys compare ignoring case, so "Admin" and "admin" find the same entry.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, (string Password, string DisplayName, UserRole Role)> Users =
        new Dictionary<string, (string Password, string DisplayName, UserRole Role)>(StringComparer.OrdinalIgnoreCase)
        {
            ["operator"] = ("123456", "操作员", UserRole.Operator),
            ["technician"] = ("123456", "调试员", UserRole.Technician),
            ["engineer"] = ("123456", "工艺工程师", UserRole.Engineer),
            ["admin"] = ("123456", "系统管理员", UserRole.Administrator)
        };

    public Task<AuthenticatedUser?> SignInAsync(string userName, string password, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The name is trimmed before lookup, but the password is compared exactly, including case
        // and whitespace.
        if (!Users.TryGetValue(userName.Trim(), out var user) || user.Password != password)
        {
            return Task.FromResult<AuthenticatedUser?>(null);
        }

        // The returned user name is trimmed and lowercased, so " ADMIN " signs in as "admin".
        return Task.FromResult<AuthenticatedUser?>(new AuthenticatedUser(
            userName.Trim().ToLowerInvariant(),
            user.DisplayName,
            user.Role,
            PermissionMatrix.For(user.Role)));
    }
}
