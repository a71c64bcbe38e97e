using System.Diagnostics;
using Dravavik.Supervisor.Application;

namespace Dravavik.Supervisor.Infrastructure;

/// <summary>
/// Keeps the last 200 durations of one kind of PLC operation and gives their last value and 95th
/// percentile (the nearest-rank value of the sorted window).
/// </summary>
public sealed class PlcTimingRecorder
{
    private const int WindowSize = 200;
    private readonly Queue<double> _samples = new();

    public PlcTimingSeries Series
    {
        get
        {
            lock (_samples)
            {
                if (_samples.Count == 0) return new PlcTimingSeries(0, 0, 0);
                var sorted = _samples.Order().ToArray();
                return new PlcTimingSeries(_samples.Last(), sorted[(int)Math.Ceiling(sorted.Length * 0.95) - 1], sorted.Length);
            }
        }
    }

    public void Add(TimeSpan elapsed)
    {
        lock (_samples)
        {
            _samples.Enqueue(elapsed.TotalMilliseconds);
            if (_samples.Count > WindowSize) _samples.Dequeue();
        }
    }

    /// <summary>Times the operation whether it completes or throws.</summary>
    public async Task<T> TimeAsync<T>(Func<Task<T>> operation)
    {
        var started = Stopwatch.GetTimestamp();
        try { return await operation(); }
        finally { Add(Stopwatch.GetElapsedTime(started)); }
    }

    public Task TimeAsync(Func<Task> operation) => TimeAsync(async () => { await operation(); return true; });
}
