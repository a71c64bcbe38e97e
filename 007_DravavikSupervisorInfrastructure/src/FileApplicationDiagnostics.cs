/*
 * Appends timestamped diagnostic entries to one text log file. Each entry holds the category,
 * message, process path, runtime version and architecture, optional exception text and a 96-dash
 * separator line.
 */
using Dravavik.Supervisor.Application;
using System.Runtime.InteropServices;
using System.Text;

namespace Dravavik.Supervisor.Infrastructure;

public sealed class FileApplicationDiagnostics : IApplicationDiagnostics
{
    private readonly object _sync = new();

    public FileApplicationDiagnostics(string logFilePath)
    {
        LogFilePath = logFilePath;
    }

    public string LogFilePath { get; }

    public void Write(string category, string message, Exception? exception = null)
    {
        // Any failure, such as a directory that cannot be created or a locked file, is swallowed,
        // so logging never throws back to the caller.
        try
        {
            var directory = Path.GetDirectoryName(LogFilePath);
            if (!string.IsNullOrWhiteSpace(directory))
            {
                Directory.CreateDirectory(directory);
            }

            var builder = new StringBuilder()
                .AppendLine($"[{DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss.fff zzz}] {category}")
                .AppendLine(message)
                .AppendLine($"Process: {Environment.ProcessPath}")
                .AppendLine($"Runtime: {Environment.Version} / {RuntimeInformation.ProcessArchitecture}");
            if (exception is not null)
            {
                builder.AppendLine(exception.ToString());
            }

            builder.AppendLine(new string('-', 96));
            // The lock keeps appends from threads sharing this instance from interleaving; other
            // instances writing the same path are not covered by it.
            lock (_sync)
            {
                File.AppendAllText(LogFilePath, builder.ToString(), Encoding.UTF8);
            }
        }
        catch
        {
            // 诊断日志不能成为业务路径的二次故障点。
        }
    }
}
