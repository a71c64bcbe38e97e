/*
 * Reports a production cycle's connection, start, tray-count and acknowledgement state with a
 * status message.
 */
namespace Dravavik.Supervisor.Application;

public sealed record PlcProductionCycleSnapshot(
    bool Connected,
    bool Initialized,
    bool AutoStartEnabled,
    bool StartSent,
    int CompletedTrayCount,
    bool BatchCompleted,
    int SingleTrayAcknowledgements,
    string Message,
    int? StoredTrayCount = null);
