/*
 * Immutable record of one camera device's identifiers, model, names, transport and address.
 */
namespace Dravavik.Supervisor.Domain;

public sealed record CameraDeviceDescriptor(
    string Id,
    string SerialNumber,
    string ModelName,
    string UserDefinedName,
    string Transport,
    string Address);
