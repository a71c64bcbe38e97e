/*
 * Fixed protocol name and version strings, and a record for one robot target pose request.
 */
namespace Dravavik.Supervisor.Domain;

public static class AbProtocolConstants
{
    public const string Protocol = "DRAVAVIK-A-B";
    public const string Version = "1.5";
}

public sealed record RobotPositionCommand(
    string RequestId,
    double X,
    double Y,
    double Z,
    double R,
    string CoordinateSystem);
