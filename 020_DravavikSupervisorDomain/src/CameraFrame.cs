/*
 * Immutable captured image: raw pixel bytes with size, pixel format, frame number, capture time,
 * exposure and gain.
 */
namespace Dravavik.Supervisor.Domain;

/// <summary>
/// Record equality compares Data by array reference, not by byte content.
/// </summary>
public sealed record CameraFrame(
    byte[] Data,
    int Width,
    int Height,
    string PixelFormat,
    long FrameNumber,
    DateTimeOffset CapturedAt,
    double ExposureMicroseconds,
    double Gain);
