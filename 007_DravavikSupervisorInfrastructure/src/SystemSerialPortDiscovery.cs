/*
 * Reads the serial port names known to the operating system and passes them, with the configured
 * port, to SerialPortCandidateOrdering without opening any port.
 */
using Dravavik.Supervisor.Application;

namespace Dravavik.Supervisor.Infrastructure;

/// <summary>
/// 基于 System.IO.Ports 的串口发现，不主动打开串口
/// </summary>
public sealed class SystemSerialPortDiscovery : ISerialPortDiscovery
{
    public IReadOnlyList<string> GetCandidatePortNames(string preferredPortName, bool includeDetectedPorts)
    {
        string[] detectedPorts;
        try
        {
            detectedPorts = includeDetectedPorts ? System.IO.Ports.SerialPort.GetPortNames() : [];
        }
        catch
        {
            detectedPorts = [];
        }

        return SerialPortCandidateOrdering.Create(preferredPortName, detectedPorts, includeDetectedPorts);
    }
}
