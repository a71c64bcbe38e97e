using System.Text.Json;
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;
using Dravavik.Supervisor.Infrastructure;
using Dravavik.Supervisor.Simulation;

namespace Dravavik.Supervisor.Tests;

/// <summary>
/// AbProtocolService joined as App joins it: the equipment controller over the simulated PLC, the
/// simulated vision adapter and, in PLC mode, the production cycle; the safety state file lives in a
/// temporary folder. Published events are collected for the tests to wait on.
/// </summary>
internal sealed class AbProtocolRig : IDisposable
{
    private readonly List<AbProtocolEnvelope> _events = [];

    public AbProtocolRig(bool plcMode = true)
    {
        Settings.AbProtocol.SafetyStatePath = Path.Combine(Folder, "ab-safety-state.json");
        if (plcMode) Cycle = new PlcProductionCycleService(Plc, Settings);
        Service = Restart();
    }

    public string Folder { get; } = Directory.CreateTempSubdirectory("ab-protocol-").FullName;
    public SimulatedPlcPointService Plc { get; } = new();
    public SimulatedVisionMasterAdapter Vision { get; } = new();
    public AppSettings Settings { get; } = new() { AbProtocol = { CommandPulseMilliseconds = 20 } };
    public PlcProductionCycleService? Cycle { get; }
    public AbProtocolService Service { get; private set; }

    /// <summary>A new service over the same PLC and safety file, as after a program restart.</summary>
    public AbProtocolService Restart()
    {
        Service?.Dispose();
        Service = new AbProtocolService(new PlcAbEquipmentController(Plc, Settings), Vision, Settings, Cycle);
        Service.EventPublished += (_, e) => { lock (_events) _events.Add(e.Message); };
        return Service;
    }

    public static AbProtocolEnvelope Request(string command, object payload, string? requestId = null) => new()
    {
        MessageType = "request", MessageId = $"MSG-B-{Guid.NewGuid():N}", RequestId = requestId ?? $"REQ-{Guid.NewGuid():N}",
        Source = "B", Command = command, Payload = JsonSerializer.SerializeToElement(payload)
    };

    public static object Hello(int trayCount = 1) => new { clientId = "B-01", supportedVersions = new[] { "1.5" }, trayCount };

    public async Task<AbProtocolEnvelope> SendAsync(string command, object payload, string? requestId = null) =>
        (await Service.HandleAsync(Request(command, payload, requestId)))[0];

    public async Task<AbProtocolEnvelope> WaitAsync(Func<AbProtocolEnvelope, bool> match)
    {
        for (var waited = 0; waited < 5_000; waited += 20)
        {
            lock (_events) if (_events.FirstOrDefault(match) is { } found) { _events.Remove(found); return found; }
            await Task.Delay(20);
        }
        throw new TimeoutException("no matching A/B event");
    }

    public Task<AbProtocolEnvelope> FinalAsync(string requestId) => WaitAsync(message => message.RequestId == requestId);

    /// <summary>hello in PLC mode, the production start, then a move that reaches its first point.</summary>
    public async Task<string> MoveToFirstPointAsync(object move)
    {
        Assert.Equal("completed", (await SendAsync("session.hello", Hello())).Status);
        if (Cycle is not null && !Cycle.Snapshot.StartSent) await Cycle.StartAsync();
        var accepted = await SendAsync("motion.moveSphere", move);
        Assert.Equal("accepted", accepted.Status);
        await WaitAsync(message => message.Event == "motion.statusChanged");
        return accepted.RequestId!;
    }

    public void Dispose()
    {
        Service.Dispose();
        // A move still running may be writing the safety file.
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}

internal static class TestHelpers
{
    /// <summary>Waits up to five seconds for the condition, then asserts it.</summary>
    public static async Task WaitUntilAsync(Func<bool> condition)
    {
        for (var waited = 0; !condition() && waited < 5_000; waited += 20) await Task.Delay(20);
        Assert.True(condition());
    }

    public static async Task<int> ReadIntAsync(this SimulatedPlcPointService plc, string key) =>
        Convert.ToInt32((await plc.ReadPointAsync(plc.PointDefinitions.Single(point => point.Key == key))).Value);
}

internal sealed class FaultRecorder : IApplicationFaultSink
{
    public List<ApplicationFault> Faults { get; } = [];
    public event EventHandler<ApplicationFault>? FaultReported;

    public void Report(string operation, Exception exception, bool requiresSafetyStop = false)
    {
        var fault = new ApplicationFault(operation, exception.Message, exception, requiresSafetyStop, DateTimeOffset.Now);
        lock (Faults) Faults.Add(fault);
        FaultReported?.Invoke(this, fault);
    }
}
