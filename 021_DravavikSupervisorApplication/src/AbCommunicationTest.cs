using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Application;

/// <summary>
/// Null timeouts on HomeAsync and PressAsync leave the wait to the implementation, and
/// MoveAxisAsync picks one maintenance axis instead of moving the whole position.
/// </summary>
public interface IAbEquipmentController{Task<AbEquipmentStatus> GetStatusAsync(CancellationToken cancellationToken=default);Task<(bool Connected,bool EquipmentReady,bool SupportInPlace,bool PressInPlace)> GetHandoverStatusAsync(CancellationToken cancellationToken=default);Task HomeAsync(int? timeoutMilliseconds=null,CancellationToken cancellationToken=default);Task PressAsync(int? timeoutMilliseconds=null,CancellationToken cancellationToken=default);Task MoveAsync(int positionIndex,CancellationToken cancellationToken=default);Task MoveAxisAsync(MaintenanceMotionAxis axis,int positionIndex,CancellationToken cancellationToken=default);Task StopAsync(CancellationToken cancellationToken=default);}
/// <summary>
/// Thrown by an equipment controller when the PLC refuses or fails an action; ErrorCode is the
/// protocol result code the failure is reported with.
/// </summary>
public sealed class AbEquipmentException(int errorCode,string message):Exception(message){public int ErrorCode{get;}=errorCode;}
/// <summary>
/// HandleAsync can return zero, one or several envelopes for one request, and EventPublished
/// carries messages that are not replies to a request.
/// </summary>
public interface IAbProtocolService{AbProtocolSnapshot Snapshot{get;}Task<IReadOnlyList<AbProtocolEnvelope>> HandleAsync(AbProtocolEnvelope request,CancellationToken cancellationToken=default);Task HandleDisconnectedAsync(CancellationToken cancellationToken=default);event EventHandler<AbProtocolMessageEventArgs>? EventPublished;}
