/*
 * Carries a failed operation's message, optional exception, safety-stop flag and timestamp.
 */
namespace Dravavik.Supervisor.Application;

public sealed record ApplicationFault(
    string Operation,
    string Message,
    Exception? Exception,
    bool RequiresSafetyStop,
    DateTimeOffset Timestamp);
