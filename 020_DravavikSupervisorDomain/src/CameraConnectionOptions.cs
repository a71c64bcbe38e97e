/*
 * Immutable settings for opening a camera by serial number, with software triggering on by
 * default.
 */
namespace Dravavik.Supervisor.Domain;

public sealed record CameraConnectionOptions(
    string SerialNumber,
    double ExposureMicroseconds,
    double Gain,
    int FrameTimeoutMilliseconds,
    bool SoftwareTrigger = true);
