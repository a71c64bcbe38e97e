using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Infrastructure;

/// <summary>
/// The PLC point map file: one indented JSON array of point definitions, enums as their names.
/// </summary>
public sealed class PlcPointMapRepository
{
    /// <summary>
    /// A missing file or a JSON null gives an empty list, which callers treat as "no map there".
    /// </summary>
    public async Task<IReadOnlyList<PlcPointDefinition>> LoadAsync(string path, CancellationToken cancellationToken = default)
    {
        if (!File.Exists(path)) return [];
        await using var stream = File.OpenRead(path);
        return await JsonSerializer.DeserializeAsync<List<PlcPointDefinition>>(stream, Options, cancellationToken) ?? [];
    }

    public async Task SaveAsync(string path, IReadOnlyList<PlcPointDefinition> points, CancellationToken cancellationToken = default)
    {
        var directory = Path.GetDirectoryName(path);
        if (!string.IsNullOrWhiteSpace(directory)) Directory.CreateDirectory(directory);
        await using var stream = File.Create(path);
        await JsonSerializer.SerializeAsync(stream, points, Options, cancellationToken);
    }

    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true,
        // Display names stay readable Chinese text in the file.
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        Converters = { new JsonStringEnumConverter() }
    };
}
