/*
 * Loads and saves the list of process point configurations as an indented JSON array in a single
 * file, and matches property names case-insensitively when reading.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Infrastructure;

public sealed class JsonProcessPointRepository : IProcessPointRepository
{
    private readonly string _filePath;

    public JsonProcessPointRepository(string filePath)
    {
        _filePath = filePath;
    }

    public async Task<IReadOnlyList<ProcessPointConfiguration>> LoadAsync(CancellationToken cancellationToken = default)
    {
        // A missing file, or a file whose content is the JSON literal null, yields an empty list
        // rather than an error.
        if (!File.Exists(_filePath))
        {
            return [];
        }

        await using var stream = File.OpenRead(_filePath);
        var points = await JsonSerializer.DeserializeAsync<List<ProcessPointConfiguration>>(stream, Options, cancellationToken);
        return points ?? [];
    }

    public async Task SaveAsync(IReadOnlyList<ProcessPointConfiguration> points, CancellationToken cancellationToken = default)
    {
        var directory = Path.GetDirectoryName(_filePath);
        if (!string.IsNullOrWhiteSpace(directory))
        {
            Directory.CreateDirectory(directory);
        }
        // File.Create truncates any existing file and writes in place, with no temporary-file
        // swap.
        await using var stream = File.Create(_filePath);
        await JsonSerializer.SerializeAsync(stream, points, Options, cancellationToken);
    }

    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true
    };
}
