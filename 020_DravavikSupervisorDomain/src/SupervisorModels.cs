/*
 * Shared enumerations for user roles and permissions, device kinds, connection, machine and
 * production states, alarm severities, and PLC register areas, value types and word orders.
 */
namespace Dravavik.Supervisor.Domain;

public enum UserRole
{
    Operator,
    Technician,
    Engineer,
    Administrator
}

public enum Permission
{
    ViewDashboard,
    RunAutomatic,
    PauseAutomatic,
    AcknowledgeAlarm,
    ManualControl,
    EditPositions,
    EditRecipes,
    ViewDiagnostics,
    EditCommunication,
    ExportTraceability,
    ManageUsers,
    EditSystemSettings
}

public enum DeviceKind
{
    Plc,
    Robot,
    RobotPosition,
    Camera,
    Vision,
    LightController,
    PowerSwitch,
    IntegratingSphere,
    TestProgram,
    PlanApi
}

public enum ConnectionState
{
    Online,
    Degraded,
    Offline,
    Alarm
}

public enum MachineState
{
    Idle,
    Running,
    Paused,
    Stopped,
    Alarm,
    Maintenance
}

public enum MaintenanceMotionAxis
{
    Sphere,
    X,
    Z
}

public enum TestResult
{
    Pending,
    Pass,
    Fail,
    Error
}

public enum ProductionPhase
{
    Idle,
    Checking,
    Scanning,
    Vision,
    Moving,
    Powering,
    Testing,
    Reporting,
    Paused,
    Alarm,
    Completed,
    Stopped
}

public enum AlarmSeverity
{
    Information,
    Warning,
    Error,
    Safety
}

/// <summary>
/// Only Coil and HoldingRegister are produced by the address resolver; the other areas are used
/// elsewhere.
/// </summary>
public enum PlcAddressArea
{
    Coil,
    DiscreteInput,
    HoldingRegister,
    InputRegister
}

public enum PlcValueType
{
    Boolean,
    UInt16,
    Int16,
    UInt32,
    Int32,
    Float32
}

/// <summary>
/// Register word order for multi-register values: the resolver assigns CDAB to Int32 D registers
/// and ABCD to coils and HM/HS registers.
/// </summary>
public enum PlcDataOrder
{
    ABCD,
    CDAB
}
