/*
 * Immutable outcome of running a named procedure, with its message, outputs and elapsed time.
 */
namespace Dravavik.Supervisor.Domain;

/// <summary>
/// Outputs values are typed as object, so readers must cast each one.
/// </summary>
public sealed record VisionRunResult(
    bool Succeeded,
    string ProcedureName,
    string Message,
    IReadOnlyDictionary<string, object> Outputs,
    TimeSpan Elapsed);
