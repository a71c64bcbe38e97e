/*
 * Immutable snapshot of workflow state: phase, step, progress, task, product, alarm and update
 * time.
 */
namespace Dravavik.Supervisor.Domain;

public sealed record WorkflowSnapshot(
    ProductionPhase Phase,
    string PhaseText,
    string CurrentStep,
    int Progress,
    string TaskId,
    string ProductCode,
    string AlarmCode,
    string AlarmMessage,
    DateTimeOffset UpdatedAt);
