/*
 * Simulates a production run without hardware. A background loop steps through seven fixed phases
 * and publishes a new snapshot for each one. The control methods start, pause, resume, stop,
 * reset, raise an alarm or acknowledge it, each by replacing the shared snapshot. Every control
 * method holds the single-slot semaphore, so commands never interleave, but the loop itself
 * publishes without it. Shared state is the current snapshot, the run task and its cancellation
 * source, a pause flag the loop polls, and the snapshot saved at pause for resuming.
 */
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Simulation;

/// <summary>
/// No-hardware runtime that walks through a demo production workflow and publishes its snapshots.
/// </summary>
public sealed class SimulatedProductionOrchestrator : IProductionOrchestrator, IAsyncDisposable
{
    /// <summary>
    /// Lets only one public command run at a time; RunLoopAsync never takes it.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    private CancellationTokenSource? _runCancellation;
    private Task? _runTask;
    /// <summary>
    /// The loop reads this only before each step, so a pause takes hold after the current step's
    /// delay has finished.
    /// </summary>
    private bool _pauseRequested;
    private WorkflowSnapshot _snapshot = new(
        ProductionPhase.Idle,
        "就绪待机",
        "等待生产任务",
        0,
        "PO-20260818-0247",
        "NK-14P-A03",
        string.Empty,
        string.Empty,
        DateTimeOffset.Now);
    /// <summary>
    /// Kept so that Start can restore the exact phase, step text and progress that were showing
    /// when the pause was requested.
    /// </summary>
    private WorkflowSnapshot? _snapshotBeforePause;

    public bool CanRunAutomatic => true;

    public string ModeDescription => "Simulation 演示模式";

    public bool IsSimulation => true;

    public WorkflowSnapshot Snapshot => _snapshot;

    public event EventHandler<WorkflowSnapshot>? SnapshotChanged;

    public async Task StartAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);

        try
        {
            // Resume path: a paused run still has its loop task waiting on the pause flag, so
            // clearing the flag lets it go on with the next step. The fallback snapshot is used if
            // no saved one exists.
            if (_snapshot.Phase == ProductionPhase.Paused && _runTask is not null)
            {
                _pauseRequested = false;
                Publish(_snapshotBeforePause ?? _snapshot with { Phase = ProductionPhase.Checking, PhaseText = "自动运行", CurrentStep = "恢复自动流程" });
                _snapshotBeforePause = null;
                return;
            }

            // Refuses to start a second loop while one is active. It also refuses while the phase
            // is Alarm, until an acknowledge, stop or reset has moved the phase on.
            if (IsRunningPhase(_snapshot.Phase) || _snapshot.Phase == ProductionPhase.Alarm || _runTask is not null)
            {
                return;
            }

            _pauseRequested = false;
            _runCancellation?.Dispose();
            _runCancellation = new CancellationTokenSource();
            // RunLoopAsync runs synchronously up to its first delay, so the Checking snapshot is
            // already published before this assignment and before the gate is released.
            _runTask = RunLoopAsync(_runCancellation.Token);
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task PauseAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);

        try
        {
            // A pause from Idle, Stopped, Completed or Alarm has no effect.
            if (IsRunningPhase(_snapshot.Phase))
            {
                _pauseRequested = true;
                _snapshotBeforePause = _snapshot;
                Publish(_snapshot with { Phase = ProductionPhase.Paused, PhaseText = "已暂停", CurrentStep = "暂停于安全边界" });
            }
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task StopAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);

        try
        {
            // Cancellation makes the loop exit at its next delay or check without publishing
            // anything, so the Stopped snapshot set here stays the visible state.
            _runCancellation?.Cancel();
            _pauseRequested = false;
            _snapshotBeforePause = null;
            Publish(_snapshot with { Phase = ProductionPhase.Stopped, PhaseText = "已停止", CurrentStep = "受控停止 · 等待复位" });
            _runTask = null;
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task ResetAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);

        try
        {
            _runCancellation?.Cancel();
            _pauseRequested = false;
            _snapshotBeforePause = null;
            // Unlike Stop, this also zeroes progress and clears the alarm fields.
            Publish(_snapshot with { Phase = ProductionPhase.Idle, PhaseText = "就绪待机", CurrentStep = "等待生产任务", Progress = 0, AlarmCode = string.Empty, AlarmMessage = string.Empty });
            _runTask = null;
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task AcknowledgeAlarmAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);

        try
        {
            if (_snapshot.Phase == ProductionPhase.Alarm)
            {
                // Moves to Stopped rather than Idle, so progress is kept until a Reset.
                Publish(_snapshot with { Phase = ProductionPhase.Stopped, PhaseText = "已停止", CurrentStep = "报警已确认 · 等待复位", AlarmCode = string.Empty, AlarmMessage = string.Empty });
            }
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task RaiseDemoAlarmAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);

        try
        {
            _runCancellation?.Cancel();
            _runTask = null;
            _snapshotBeforePause = null;
            Publish(_snapshot with
            {
                Phase = ProductionPhase.Alarm,
                PhaseText = "设备报警",
                CurrentStep = "报警锁定 · 等待人工确认",
                AlarmCode = "E-VISION-032",
                AlarmMessage = "定位置信度低于配方阈值，自动流程已停止"
            });
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Does not take the gate. It waits for the loop to end before disposing the cancellation
    /// source and the semaphore.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        _runCancellation?.Cancel();

        if (_runTask is not null)
        {
            try
            {
                await _runTask;
            }
            catch (OperationCanceledException)
            {
                // Expected during disposal.
            }
        }

        _runCancellation?.Dispose();
        _gate.Dispose();
    }

    private async Task RunLoopAsync(CancellationToken cancellationToken)
    {
        // Each tuple holds a phase, its step text and a cumulative progress percent. At 650 ms per
        // step, an unpaused run takes about 4.5 seconds before Completed.
        var steps = new[]
        {
            (ProductionPhase.Checking, "安全检查 · PLC / 机械臂 / 急停", 8),
            (ProductionPhase.Scanning, "料盘二维码识别", 22),
            (ProductionPhase.Vision, "视觉定位 · 第 19 / 30 件", 46),
            (ProductionPhase.Moving, "PLC 模组到位 · 机械臂取放", 65),
            (ProductionPhase.Powering, "加电切换板 · DUT 03", 78),
            (ProductionPhase.Testing, "外部测试程序运行中", 92),
            (ProductionPhase.Reporting, "保存结果并回传计划系统", 100)
        };

        try
        {
            foreach (var step in steps)
            {
                // While paused, the loop waits in 100 ms ticks and still responds to cancellation.
                while (_pauseRequested)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    await Task.Delay(100, cancellationToken);
                }

                cancellationToken.ThrowIfCancellationRequested();

                Publish(_snapshot with
                {
                    Phase = step.Item1,
                    PhaseText = "自动运行",
                    CurrentStep = step.Item2,
                    Progress = step.Item3
                });

                await Task.Delay(650, cancellationToken);
            }

            Publish(_snapshot with { Phase = ProductionPhase.Completed, PhaseText = "本次完成", CurrentStep = "PASS · 等待下一任务", Progress = 100 });
        }
        catch (OperationCanceledException)
        {
            // Stop/Reset/Disposal owns the final visible state.
        }
        finally
        {
            // Clears the task reference however the loop ends, so a later Start can launch a new
            // loop.
            _runTask = null;
        }
    }

    private void Publish(WorkflowSnapshot snapshot)
    {
        // Every published snapshot is restamped here, so callers never set UpdatedAt themselves.
        _snapshot = snapshot with { UpdatedAt = DateTimeOffset.Now };
        // Handlers run synchronously on the publishing thread, which for step updates can be a
        // background thread.
        SnapshotChanged?.Invoke(this, _snapshot);
    }

    private static bool IsRunningPhase(ProductionPhase phase)
    {
        // Lists the seven loop phases; any other phase counts as not running.
        return phase is ProductionPhase.Checking
            or ProductionPhase.Scanning
            or ProductionPhase.Vision
            or ProductionPhase.Moving
            or ProductionPhase.Powering
            or ProductionPhase.Testing
            or ProductionPhase.Reporting;
    }
}
