/*
 * Checks the topology settings and returns every problem found as a list of messages, without
 * stopping at the first. An empty list means the settings passed. The helpers append to the shared
 * error list, and ValidateIpv4 also returns the parsed address so the subnet check can use it. A/B
 * protocol fields are checked only when that protocol is enabled.
 */
using System.Net;
using System.Net.Sockets;
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Infrastructure;

/// <summary>
/// 拓扑配置校验，确保 IP、端口与 PLC 串口参数合法
/// </summary>
public static class TopologySettingsValidator
{
    public static IReadOnlyList<string> Validate(AppSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);
        var errors = new List<string>();
        var pcAddress = ValidateIpv4("上位机地址", settings.ControlNetworkAddress, errors);
        var robotAddress = ValidateIpv4("机械臂定位地址", settings.RobotPosition.Address, errors);
        ValidatePort("机械臂定位端口", settings.RobotPosition.Port, errors);
        // The subnet check needs both addresses. If either failed to parse, its error is already
        // recorded and the comparison is skipped.
        if (pcAddress is not null)
        {
            ValidateSame24Subnet("机械臂定位口", pcAddress, robotAddress, errors);
        }

        ValidateSerial("PLC 直连串口", settings.PlcSerial, errors);
        // 1-247 is the Modbus unicast address range, so 0 (broadcast) is rejected.
        if (settings.PlcUnitId is < 1 or > 247)
        {
            errors.Add("PLC Modbus 站号必须为 1-247。");
        }

        if (settings.PlcPollingMilliseconds is < 200 or > 5000)
        {
            errors.Add("PLC 轮询周期必须为 200-5000 ms。");
        }

        if (string.IsNullOrWhiteSpace(settings.PlcPointMapPath))
        {
            errors.Add("PLC 点表路径不能为空。");
        }

        if (settings.AbProtocol.Enabled)
        {
            ValidateIpv4("A/B 协议监听地址", settings.AbProtocol.ListenAddress, errors);
            ValidatePort("A/B 协议监听端口", settings.AbProtocol.Port, errors);
            if (settings.AbProtocol.MaximumFrameBytes is < 1024 or > 1024 * 1024)
            {
                errors.Add("A/B 协议最大帧长度必须为 1024-1048576 字节。");
            }

            if (settings.AbProtocol.CommandPulseMilliseconds is < 20 or > 2000)
            {
                errors.Add("PLC 命令脉冲必须为 20-2000 ms。");
            }

            if (settings.AbProtocol.CommandAcceptTimeoutMilliseconds is < 100 or > 5000)
            {
                errors.Add("PLC 命令接收确认超时必须为 100-5000 ms。");
            }

            // Requires exactly 20 channel entries with 20 distinct position indexes and 20
            // distinct channel names, compared case-sensitively. A duplicate in either field fails
            // the check.
            if (settings.AbProtocol.PositionChannels.Count != 20 ||
                settings.AbProtocol.PositionChannels.Select(static item => item.PositionIndex).Distinct().Count() != 20 ||
                settings.AbProtocol.PositionChannels.Select(static item => item.Channel).Distinct(StringComparer.Ordinal).Count() != 20)
            {
                errors.Add("A/B 协议必须配置唯一的 1-20 点位与 20 个唯一通道。");
            }
        }

        // Only an absolute URL with the http or https scheme passes; a relative path or an ftp
        // address fails.
        var validPlanUrl = Uri.TryCreate(settings.PlanApi.Address, UriKind.Absolute, out var uri) &&
                           uri.Scheme is "http" or "https";
        if (!validPlanUrl)
        {
            errors.Add("客户计划系统地址必须是有效的 HTTP 或 HTTPS URL。");
        }

        return errors;
    }

    private static IPAddress? ValidateIpv4(string name, string value, ICollection<string> errors)
    {
        // TryParse also accepts IPv6, so the family check rejects an address such as ::1. A null
        // or empty value fails parsing.
        if (!IPAddress.TryParse(value, out var address) || address.AddressFamily != AddressFamily.InterNetwork)
        {
            errors.Add($"{name}不是有效的 IPv4 地址。");
            return null;
        }

        return address;
    }

    private static void ValidatePort(string name, int port, ICollection<string> errors)
    {
        if (port is < 1 or > 65535)
        {
            errors.Add($"{name}必须为 1-65535。");
        }
    }

    private static void ValidateSame24Subnet(string deviceName, IPAddress pc, IPAddress? device, ICollection<string> errors)
    {
        if (device is null) return;
        var pcBytes = pc.GetAddressBytes();
        var deviceBytes = device.GetAddressBytes();
        if (!pcBytes.Take(3).SequenceEqual(deviceBytes.Take(3)))
        {
            errors.Add($"{deviceName}与上位机不在同一 /24 网段。");
        }
    }

    private static void ValidateSerial(string name, SerialChannelSettings serial, ICollection<string> errors)
    {
        // A missing serial block records one error and skips the field checks.
        if (serial is null)
        {
            errors.Add($"{name}参数缺失。");
            return;
        }

        if (serial.BaudRate is < 110 or > 921600)
        {
            errors.Add($"{name}波特率必须为 110-921600。");
        }

        if (serial.DataBits is < 7 or > 8)
        {
            errors.Add($"{name}数据位必须为 7 或 8。");
        }

        // Parity and stop-bit names are matched case-sensitively, so "even" is rejected here,
        // although the registry's endpoint display accepts it.
        if (serial.Parity is not ("None" or "Even" or "Odd"))
        {
            errors.Add($"{name}校验位只能为 None、Even 或 Odd。");
        }

        if (serial.StopBits is not ("One" or "Two"))
        {
            errors.Add($"{name}停止位只能为 One 或 Two。");
        }
    }
}
