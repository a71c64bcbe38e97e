/*
 * Defines reusable device connection settings: serial line parameters, camera and vision-host
 * options, and a generic driver/address/port endpoint. The two classes with constructors each
 * offer an empty one that keeps the initializer defaults and a full one that overwrites every
 * field.
 */
namespace Dravavik.Supervisor.Domain;

public sealed class SerialChannelSettings
{
    public string PortName { get; set; } = string.Empty;
    public int BaudRate { get; set; } = 19_200;
    public int DataBits { get; set; } = 8;
    public string Parity { get; set; } = "None";
    public string StopBits { get; set; } = "One";

    public SerialChannelSettings()
    {
    }

    /// <summary>
    /// Sets all five properties, replacing every initializer default, such as 19_200 baud, with the
    /// caller's values.
    /// </summary>
    public SerialChannelSettings(
        string portName, int baudRate, int dataBits, string parity, string stopBits)
    {
        PortName = portName;
        BaudRate = baudRate;
        DataBits = dataBits;
        Parity = parity;
        StopBits = stopBits;
    }
}

public sealed class VeldedorVisionSettings
{
    public string MvsSdkDirectory { get; set; } =
        @"vision\MVS\Development\DotNet\AnyCpu";
    public string CameraSerialNumber { get; set; } = string.Empty;
    /// <summary>
    /// 3600 µs is 3.6 ms of exposure.
    /// </summary>
    public double ExposureMicroseconds { get; set; } = 3600;
    public double Gain { get; set; } = 2;
    public int FrameTimeoutMilliseconds { get; set; } = 2000;
    public string VisionMasterSdkDirectory { get; set; } = "vision-host";
    public string VisionMasterInstallDirectory { get; set; } = string.Empty;
    public string SolutionPath { get; set; } = string.Empty;
    public string ProcedureName { get; set; } = "定位流程";
    public bool VisionMasterOwnsCamera { get; set; } = true;
}

public sealed class DeviceEndpointSettings
{
    public string Driver { get; set; } = string.Empty;
    public string Address { get; set; } = string.Empty;
    /// <summary>
    /// Without an initializer, the port is 0 whenever the parameterless constructor is used.
    /// </summary>
    public int Port { get; set; }

    public DeviceEndpointSettings()
    {
    }

    public DeviceEndpointSettings(string driver, string address, int port)
    {
        Driver = driver;
        Address = address;
        Port = port;
    }
}
