/*
 * Records audit entries in a SQLite table. InitializeAsync creates audit_log if it is absent, and
 * AppendAsync inserts one row per call. Each call opens its own short-lived connection. The insert
 * does not create the table, so InitializeAsync must have run against the database before the
 * first append. No method here reads, updates or deletes rows.
 */
using Dravavik.Supervisor.Application;
using Microsoft.Data.Sqlite;

namespace Dravavik.Supervisor.Infrastructure;

/// <summary>
/// 操作审计 SQLite 存储，仅做 append 操作
/// </summary>
public sealed class SqliteAuditStore : IAuditStore
{
    private readonly string _connectionString;

    public SqliteAuditStore(string databasePath)
    {
        // Creates the folder of the database file. A bare file name has no directory part, so the
        // application base directory is used instead.
        Directory.CreateDirectory(Path.GetDirectoryName(databasePath) is { Length: > 0 } directory ? directory : AppContext.BaseDirectory);
        _connectionString = new SqliteConnectionStringBuilder { DataSource = databasePath }.ToString();
    }

    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        await using var connection = new SqliteConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);
        var command = connection.CreateCommand();
        command.CommandText = """
            CREATE TABLE IF NOT EXISTS audit_log (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                occurred_at TEXT NOT NULL,
                category TEXT NOT NULL,
                action TEXT NOT NULL,
                user_name TEXT NOT NULL,
                detail TEXT NOT NULL
            );
            """;
        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    public async Task AppendAsync(
        string category,
        string action,
        string userName,
        string detail,
        CancellationToken cancellationToken = default)
    {
        await using var connection = new SqliteConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);
        var command = connection.CreateCommand();
        command.CommandText = """
            INSERT INTO audit_log (occurred_at, category, action, user_name, detail)
            VALUES ($time, $category, $action, $user, $detail);
            """;
        // Stores local time in round-trip ISO 8601 text with its UTC offset, so both the
        // wall-clock time and the offset are kept.
        command.Parameters.AddWithValue("$time", DateTimeOffset.Now.ToString("O"));
        command.Parameters.AddWithValue("$category", category);
        command.Parameters.AddWithValue("$action", action);
        command.Parameters.AddWithValue("$user", userName);
        command.Parameters.AddWithValue("$detail", detail);
        await command.ExecuteNonQueryAsync(cancellationToken);
    }
}
