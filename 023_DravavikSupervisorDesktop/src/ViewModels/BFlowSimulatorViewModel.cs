/*
 * RunAsync checks the position range, calls the take-over action, then holds a
 * CancellationTokenSource in _run for the length of the run. StopCommand and Dispose cancel
 * through _run, and IsRunning gates both commands. Each step sets Status and also adds a
 * time-stamped line to Steps. Any error other than this run's cancellation leaves through
 * StartCommand to the fault sink.
 */
using System.Collections.ObjectModel;
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Desktop.ViewModels;

/// <summary>
/// Plays the peer B's flow on this station, so the production cycle can be tried without the peer:
/// write the tray count (D202), start the batch (M189) unless one is already running, wait for the
/// PLC's pressed-ready handover (D456), move through the chosen positions one at a time with a pause
/// standing for B's test at each, then request unload (M77). Starting takes the equipment over from
/// maintenance mode; stopping cancels the run and stops the axes.
/// </summary>
public sealed class BFlowSimulatorViewModel : ObservableObject, IDisposable
{
    private readonly IPlcProductionCycleService _productionCycle;
    private readonly IAbEquipmentController _equipmentController;
    private readonly AbProtocolSettings _settings;
    private readonly Action _takeOver;
    /// <summary>
    /// Non-null only while a run is in flight, so Stop and Dispose do nothing between runs.
    /// </summary>
    private CancellationTokenSource? _run;
    private bool _isRunning;
    private int _trayCount = 3;
    private int _startPosition = 1;
    private int _endPosition;
    private int _testMilliseconds = 1000;
    private string _status = "模拟 B 未运行";

    public BFlowSimulatorViewModel(
        AuthenticatedUser user,
        IPlcProductionCycleService productionCycle,
        IAbEquipmentController equipmentController,
        AppSettings settings,
        IApplicationFaultSink faultSink,
        Action takeOver)
    {
        _productionCycle = productionCycle;
        _equipmentController = equipmentController;
        _settings = settings.AbProtocol;
        _takeOver = takeOver;
        // The default range covers every configured position. With no channels, EndPosition is 0,
        // which is below StartPosition 1, so RunAsync refuses to start.
        _endPosition = _settings.PositionChannels.Count;
        // The flow starts a production batch, so it needs the same permission as the start button.
        CanRun = user.Permissions.Contains(Permission.RunAutomatic);
        // ownsExecution is left off because IsRunning is the busy flag that disables Start.
        StartCommand = new AsyncRelayCommand(faultSink, "模拟 B 流程", RunAsync, () => CanRun && !IsRunning);
        StopCommand = new RelayCommand(() => _run?.Cancel(), () => IsRunning);
    }

    public bool CanRun { get; }
    public ObservableCollection<string> Steps { get; } = [];
    public AsyncRelayCommand StartCommand { get; }
    public RelayCommand StopCommand { get; }

    public bool IsRunning
    {
        get => _isRunning;
        private set
        {
            // SetProperty returns false when the value is unchanged, so the commands re-query only
            // on a real change.
            if (!SetProperty(ref _isRunning, value)) return;
            StartCommand.NotifyCanExecuteChanged();
            StopCommand.NotifyCanExecuteChanged();
        }
    }

    public int TrayCount { get => _trayCount; set => SetProperty(ref _trayCount, value); }
    public int StartPosition { get => _startPosition; set => SetProperty(ref _startPosition, value); }
    public int EndPosition { get => _endPosition; set => SetProperty(ref _endPosition, value); }
    public int TestMilliseconds { get => _testMilliseconds; set => SetProperty(ref _testMilliseconds, value); }
    public string Status { get => _status; private set => SetProperty(ref _status, value); }

    public void Dispose() => _run?.Cancel();

    private async Task RunAsync()
    {
        var positionCount = _settings.PositionChannels.Count;
        // With 8 channels, a range of 3 to 8 passes. Ranges of 0 to 8, 3 to 9, or 5 to 4 throw
        // before the take-over, so nothing moves.
        if (StartPosition < 1 || EndPosition > positionCount || StartPosition > EndPosition)
        {
            throw new InvalidOperationException($"点位区间必须在 1～{positionCount} 内，且起点不大于终点。");
        }
        _takeOver();
        // The source is disposed when RunAsync returns, after the finally block has cleared _run.
        using var run = new CancellationTokenSource();
        _run = run;
        IsRunning = true;
        Steps.Clear();
        try
        {
            var token = run.Token;
            Step($"写入 D202 当前存放料盘数 {TrayCount}");
            await _productionCycle.PrepareStoredTrayCountAsync(TrayCount, token);
            var cycle = _productionCycle.Snapshot;
            // A batch that was started and has not completed is joined, not started again.
            if (!cycle.StartSent || cycle.BatchCompleted)
            {
                Step("写入 M189 启动自动生产");
                await _productionCycle.StartAsync(token);
            }
            Step("等待 PLC 自动压合 D456=1");
            // No axis moves before the PLC's handover completes.
            await _equipmentController.PressAsync(null, token);
            for (var position = StartPosition; position <= EndPosition; position++)
            {
                // The channel is only for the step text. A position with no entry, such as 4,
                // shows as "CH04".
                var channel = _settings.PositionChannels.FirstOrDefault(item => item.PositionIndex == position)?.Channel ?? $"CH{position:00}";
                Step($"移动到点位 {position}（{channel}）");
                await _equipmentController.MoveAsync(position, token);
                Step($"点位 {position} 已到位，模拟 B 测试 {TestMilliseconds} ms 并回告");
                // The pause uses the run token, so Stop ends it at once.
                await Task.Delay(TestMilliseconds, token);
            }
            Step("写入 M77 请求下料");
            await _productionCycle.RequestUnloadAsync(token);
            Status = $"模拟流程完成 · {DateTime.Now:HH:mm:ss}";
        }
        catch (OperationCanceledException) when (run.IsCancellationRequested)
        {
            // Only cancellation of this run's own token comes here. The axes are stopped with
            // CancellationToken.None because the run token is already cancelled.
            Status = "模拟流程已停止，正在停止运动";
            await _equipmentController.StopAsync(CancellationToken.None);
            Status = $"模拟流程已停止 · {DateTime.Now:HH:mm:ss}";
        }
        catch (Exception exception)
        {
            Status = "模拟流程失败：" + exception.GetBaseException().Message;
            // Rethrown so that StartCommand reports it to the fault sink under "模拟 B 流程".
            throw;
        }
        finally
        {
            // Runs on success, stop and failure alike, so Start becomes available again.
            _run = null;
            IsRunning = false;
        }
    }

    private void Step(string text)
    {
        Status = text;
        Steps.Add($"{DateTime.Now:HH:mm:ss} {text}");
    }
}
