/*
 * Stands in as the production orchestrator when the A/B 1.5 program on the PLC side drives the
 * workflow, so automatic operation is reported as unavailable. Start, pause, reset, alarm
 * acknowledgement and demo alarms all return faulted tasks that carry the same
 * InvalidOperationException. Only StopAsync does real work. It reads the protocol service snapshot
 * to choose between the protocol's disconnect handling and a plain equipment stop, then publishes
 * an Idle snapshot through SnapshotChanged.
 */
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Infrastructure;

/// <summary>
/// A/B 1.5 模式下，业务动作由 PLC 程序/DRAVAVIK-A-B 1.5 发起和完成。
/// 本类只提供基础设施按钮的 PLC 状态请求，不再使用本机 PLC 快照
/// 或本机定时器生成业务流程上的“假完成”。
/// </summary>
public sealed class ExternalAbProductionOrchestrator : IProductionOrchestrator
{
    private readonly IAbEquipmentController _equipmentController;
    private readonly IAbProtocolService _protocolService;

    /// <summary>
    /// Initial snapshot stays in Idle with empty step fields; only StopAsync replaces it, always
    /// back to Idle with a new step text.
    /// </summary>
    private WorkflowSnapshot _snapshot = new(
        ProductionPhase.Idle,
        "A/B 外部控制",
        "本机自动编排未启用，请通过 DRAVAVIK-A-B 1.5 执行业务流程",
        0,
        string.Empty,
        string.Empty,
        string.Empty,
        string.Empty,
        DateTimeOffset.Now);

    public ExternalAbProductionOrchestrator(IAbEquipmentController equipmentController, IAbProtocolService protocolService)
    {
        _equipmentController = equipmentController;
        _protocolService = protocolService;
    }

    public bool CanRunAutomatic => false;
    public bool IsSimulation => false;
    public string ModeDescription => "DRAVAVIK-A-B 1.5 外部控制模式";
    public WorkflowSnapshot Snapshot => _snapshot;
    public event EventHandler<WorkflowSnapshot>? SnapshotChanged;

    /// <summary>
    /// Returns a faulted task instead of throwing, so callers see the exception only when they
    /// await the result.
    /// </summary>
    public Task StartAsync(CancellationToken cancellationToken = default) =>
        Task.FromException(CreateUnavailableException());

    public Task PauseAsync(CancellationToken cancellationToken = default) =>
        Task.FromException(CreateUnavailableException());

    public async Task StopAsync(CancellationToken cancellationToken = default)
    {
        var protocol = _protocolService.Snapshot;
        // While a motion request id is present, or the protocol is in one of the five busy states,
        // the stop goes through the protocol service. Otherwise, for example in an idle state with
        // no request id, the controller stop is sent directly.
        if (protocol.ActiveMotionRequestId is not null
            || protocol.State is "homing" or "pressing" or "moving" or "waitingTest" or "visionRunning")
        {
            await _protocolService.HandleDisconnectedAsync(cancellationToken);
        }
        else
        {
            await _equipmentController.StopAsync(cancellationToken);
        }
        // Runs only after the chosen stop call completes; if that call throws, the snapshot is
        // left unchanged.
        Publish(_snapshot with
        {
            Phase = ProductionPhase.Idle,
            PhaseText = "A/B 外部控制",
            CurrentStep = "已向 PLC 请求安全停止；请在业务流程页确认 A/B 安全状态"
        });
    }

    public Task ResetAsync(CancellationToken cancellationToken = default) =>
        Task.FromException(CreateUnavailableException());

    public Task AcknowledgeAlarmAsync(CancellationToken cancellationToken = default) =>
        Task.FromException(CreateUnavailableException());

    public Task RaiseDemoAlarmAsync(CancellationToken cancellationToken = default) =>
        Task.FromException(CreateUnavailableException());

    private void Publish(WorkflowSnapshot snapshot)
    {
        // Every published snapshot gets a fresh timestamp, and handlers run synchronously on the
        // caller's thread.
        _snapshot = snapshot with { UpdatedAt = DateTimeOffset.Now };
        SnapshotChanged?.Invoke(this, _snapshot);
    }

    private static InvalidOperationException CreateUnavailableException()
    {
        return new InvalidOperationException(
            "真实设备模式不提供本机模拟自动流程。请通过 DRAVAVIK-A-B 1.5 业务流程执行，并在业务流程页确认最终状态。");
    }
}
