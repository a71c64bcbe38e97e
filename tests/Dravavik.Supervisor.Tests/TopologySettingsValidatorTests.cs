/*
 * Checks the settings validator, which returns a list of error texts for a network and device
 * setup. A setup on 127.0.0.x passes. Each theory case breaks one rule and looks for a fragment of
 * the matching error. A disabled protocol listener is not checked.
 */
using Dravavik.Supervisor.Domain;
using Dravavik.Supervisor.Infrastructure;

namespace Dravavik.Supervisor.Tests;

public sealed class TopologySettingsValidatorTests
{
    /// <summary>
    /// Every address is on 127.0.0.x, so all endpoints share one /24 subnet with the control
    /// address.
    /// </summary>
    private static AppSettings LocalSettings() => new()
    {
        ControlNetworkAddress = "127.0.0.1",
        RobotPosition = new DeviceEndpointSettings("Robot.PositionTcp", "127.0.0.2", 5000),
        PlanApi = new DeviceEndpointSettings("WebApi", "http://127.0.0.1/api", 0),
        AbProtocol = new AbProtocolSettings { ListenAddress = "127.0.0.1" }
    };

    [Fact]
    public void Accepts_a_complete_local_topology() => Assert.Empty(TopologySettingsValidator.Validate(LocalSettings()));

    public static TheoryData<Action<AppSettings>, string> BrokenSettings => new()
    {
        { settings => settings.RobotPosition.Address = "127.0.1.2", "同一 /24" },
        { settings => settings.ControlNetworkAddress = "::1", "上位机地址" },
        { settings => settings.PlcSerial.Parity = "Mark", "校验位" },
        { settings => settings.PlcSerial.StopBits = "OnePointFive", "停止位" },
        { settings => settings.PlcUnitId = 0, "站号" },
        { settings => settings.PlcPollingMilliseconds = 100, "轮询周期" },
        { settings => settings.AbProtocol.Port = 0, "监听端口" },
        { settings => settings.AbProtocol.PositionChannels[1] = new PositionChannelMapping(2, "CH01"), "20 个唯一通道" },
        { settings => settings.PlanApi.Address = "ftp://127.0.0.1/api", "HTTP" }
    };

    [Theory]
    [MemberData(nameof(BrokenSettings))]
    public void Reports_each_broken_rule(Action<AppSettings> breakSettings, string expected)
    {
        var settings = LocalSettings();
        breakSettings(settings);
        // The expected fragment only has to appear in one of the returned errors.
        Assert.Contains(TopologySettingsValidator.Validate(settings), error => error.Contains(expected));
    }

    [Fact]
    public void A_disabled_protocol_skips_its_listener_checks()
    {
        var settings = LocalSettings();
        settings.AbProtocol.Enabled = false;
        // Port 0 would fail the listener check if the protocol were enabled.
        settings.AbProtocol.Port = 0;
        Assert.Empty(TopologySettingsValidator.Validate(settings));
    }
}
