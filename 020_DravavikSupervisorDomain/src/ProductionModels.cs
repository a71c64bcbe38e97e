namespace Dravavik.Supervisor.Domain;

/// <summary>
/// One plan task as the plan system lists it and the dashboard shows it; Completed counts the
/// units already done out of Quantity.
/// </summary>
public sealed record ProductionTask(
    string TaskId,
    string ProductCode,
    string TrayQrCode,
    string Recipe,
    int Quantity,
    int Completed,
    string CurrentStep,
    TestResult LastResult);

/// <summary>
/// One stored process point: a position index, the channel it serves, and optionally its name and
/// the PLC register key that holds its position.
/// </summary>
public sealed record ProcessPointConfiguration(
    int PositionIndex,
    string Channel,
    string? Name = null,
    string? RegisterKey = null);

/// <summary>
/// One tested unit in the traceability list.
/// </summary>
public sealed record TraceRecord(
    string SerialNumber,
    string TaskId,
    string ProductCode,
    string TrayQrCode,
    string RecipeVersion,
    TestResult Result,
    double CycleSeconds,
    DateTimeOffset TestedAt);
