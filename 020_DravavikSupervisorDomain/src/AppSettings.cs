/*
 * Holds the station's whole configuration in one mutable object whose initializers give a complete
 * default setup. It covers endpoints for the PLC, camera, robot position and plan API, along with
 * serial line parameters, the vision and AB protocol sections, and polling, timeout and retention
 * values. Each AppSettings instance creates its own nested settings objects.
 */
namespace Dravavik.Supervisor.Domain;

public sealed class AppSettings
{
    public int ConfigurationVersion { get; set; } = 12;
    public string StationName { get; set; } = "DRAVAVIK-AT-01";
    public string ControlNetworkAddress { get; set; } = "192.168.1.10";
    /// <summary>
    /// The PLC endpoint carries the serial port name as its address with port 0, and PlcSerial
    /// defaults to the same COM1 name.
    /// </summary>
    public DeviceEndpointSettings Plc { get; set; } =
        new("JMC101.ModbusRtu", "COM1", 0);
    public SerialChannelSettings PlcSerial { get; set; } =
        new("COM1", 19200, 8, "None", "One");
    public bool PlcAutoDiscoverPort { get; set; }
    public DeviceEndpointSettings Camera { get; set; } =
        new("Hikrobot.MVS", "192.168.1.50", 0);
    public VeldedorVisionSettings Vision { get; set; } = new();
    public DeviceEndpointSettings RobotPosition { get; set; } =
        new("Robot.PositionTcp", "192.168.1.20", 5000);
    public DeviceEndpointSettings PlanApi { get; set; } =
        new("WebApi", "http://192.168.10.100/api", 0);
    public AbProtocolSettings AbProtocol { get; set; } = new();
    public int PlcPollingMilliseconds { get; set; } = 200;
    public int PlcUnitId { get; set; } = 1;
    public string PlcPointMapPath { get; set; } = "config/plc-point-map.json";
    public int PlcConnectTimeoutMilliseconds { get; set; } = 1500;
    public int PlcReadTimeoutMilliseconds { get; set; } = 1000;
    public PlcMotionParameterSettings PlcMotionParameters { get; set; } = new();
    public int ImageRetentionDays { get; set; } = 90;
    public bool AutoStartApplication { get; set; } = true;
}
