/*
 * Checks that the SQLite audit store creates its database and keeps each appended entry unchanged.
 * The row is read back through a separate connection. The detail mixes a semicolon, quotes and
 * non-ASCII text, so any change to it on the way in would show.
 */
using Dravavik.Supervisor.Infrastructure;
using Microsoft.Data.Sqlite;

namespace Dravavik.Supervisor.Tests;

public sealed class SqliteAuditStoreTests
{
    [Fact]
    public async Task Appended_entries_are_stored_as_given()
    {
        var folder = Directory.CreateTempSubdirectory("supervisor-audit-").FullName;
        // The db subfolder does not exist yet, so the store has to create it for the test to pass.
        var databasePath = Path.Combine(folder, "db", "supervisor.db");
        try
        {
            var store = new SqliteAuditStore(databasePath);
            await store.InitializeAsync();
            // A second initialization on the same database succeeds.
            await store.InitializeAsync();
            await store.AppendAsync("Manual", "DebugWrite", "admin", "D156=3; Label='Y' 目标");

            // Pooling is off so that this connection lets go of the file when it is disposed.
            await using var connection = new SqliteConnection($"Data Source={databasePath};Pooling=False");
            await connection.OpenAsync();
            var command = connection.CreateCommand();
            command.CommandText = "SELECT category, action, user_name, detail, occurred_at FROM audit_log";
            await using var reader = await command.ExecuteReaderAsync();
            Assert.True(await reader.ReadAsync());
            Assert.Equal(("Manual", "DebugWrite", "admin", "D156=3; Label='Y' 目标"),
                (reader.GetString(0), reader.GetString(1), reader.GetString(2), reader.GetString(3)));
            // occurred_at is stored as text that parses as a date and time.
            Assert.True(DateTimeOffset.TryParse(reader.GetString(4), out _));
            Assert.False(await reader.ReadAsync());
        }
        finally
        {
            // Pooled connections from the store could still hold the file open and make the folder
            // delete fail.
            SqliteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }
    }
}
