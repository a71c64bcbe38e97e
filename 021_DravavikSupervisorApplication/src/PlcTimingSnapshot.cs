/*
 * Groups the latest and 95th-percentile durations, with sample counts, for queue wait, frame,
 * selected-read and snapshot timing.
 */
namespace Dravavik.Supervisor.Application;

public sealed record PlcTimingSeries(
    double LastMilliseconds,
    double P95Milliseconds,
    long Samples);

public sealed record PlcCommunicationTiming(
    PlcTimingSeries QueueWait,
    PlcTimingSeries Frame,
    PlcTimingSeries SelectedRead,
    PlcTimingSeries Snapshot);
