// Plain stand-in for the vision host process (Dravavik.Supervisor.VisionMasterHost.exe), the separate
// program inside which the vision platform runs. No vision platform is here: the host keeps the state
// it was given (solution path, procedure name, editor shown) and answers VisionMasterAdapter from it,
// one JSON request and one JSON reply per line on standard input and output. A run says that no
// vision platform is installed.
using System.Text;
using System.Text.Json;
using Dravavik.Supervisor.VisionMasterHost;

// Serves one request per input line until a shutdown request or the end of input, and answers each
// in order on standard output. Each line is read as a HostRequest with the web defaults (camelCase
// names, case-insensitive matching). A line that is not valid JSON, or is the literal null,
// becomes request 0 with an unknown command, so it gets a reply with Ok false instead of ending
// the host. HostState keeps the solution path, procedure name and the loaded and editor flags
// between requests, so save and run succeed only after an initialize, or a showEditor with a path,
// has found the solution file.
var json = new JsonSerializerOptions(JsonSerializerDefaults.Web);
using var input = new StreamReader(Console.OpenStandardInput(), new UTF8Encoding(false));
// AutoFlush puts each reply on the pipe as soon as it is written; without it the adapter could
// wait on a reply held in the buffer. The encoding writes no byte order mark, so the first reply
// line starts with its JSON.
using var output = new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)) { AutoFlush = true };
var host = new HostState();
while (input.ReadLine() is { } line)
{
    // Blank lines get no reply, so they must not be counted as requests by the other side.
    if (string.IsNullOrWhiteSpace(line)) continue;
    HostRequest? request;
    try
    {
        request = JsonSerializer.Deserialize<HostRequest>(line, json);
    }
    catch (JsonException)
    {
        request = null;
    }

    // Serialize writes the reply without indentation, which keeps it on the one line the adapter
    // reads.
    output.WriteLine(JsonSerializer.Serialize(host.Answer(request ?? new HostRequest(0, "(unreadable)")), json));
    // The shutdown reply is written before the loop ends, so the adapter still gets its answer;
    // disposing the streams then ends the host.
    if (request?.Command == "shutdown") break;
}

namespace Dravavik.Supervisor.VisionMasterHost
{
    public sealed record HostRequest(long Id, string Command, string? SolutionPath = null, string? ProcedureName = null,
        string? InstallDirectory = null);

    public sealed record HostReply(long Id, bool Ok, string Message, bool IsRunning, bool IsSolutionLoaded,
        bool IsEditorVisible, int ProcessId, string SolutionPath, bool Succeeded = false, string? ProcedureName = null,
        IReadOnlyDictionary<string, object>? Outputs = null, double ElapsedMilliseconds = 0);

    /// <summary>The state the adapter gave this host, and the answer to each request from it.</summary>
    public sealed class HostState
    {
        private string _solutionPath = string.Empty;
        private string _procedureName = string.Empty;
        private bool _isSolutionLoaded;
        private bool _isEditorVisible;

        /// <summary>
        /// A command not matched below, including a missing one, gets Ok false with the command
        /// echoed; status always answers Ok true.
        /// </summary>
        public HostReply Answer(HostRequest request) => request.Command switch
        {
            "initialize" => Load(request),
            "status" => Reply(request, true, _isSolutionLoaded ? $"方案已加载：{Path.GetFileName(_solutionPath)}" : "VisionMaster Host 运行中，未加载方案"),
            "showEditor" => ShowEditor(request),
            "hideEditor" => SetEditor(request, false),
            "save" => _isSolutionLoaded ? Reply(request, true, $"方案已保存：{_solutionPath}") : NotLoaded(request),
            "run" => Run(request),
            "shutdown" => Reply(request, true, "VisionMaster Host 已退出"),
            _ => Reply(request, false, $"无法识别的请求：{request.Command}")
        };

        /// <summary>
        /// A blank path, or one with no file behind it, fails without touching the state, so a
        /// solution loaded earlier stays loaded. A request with no procedure name keeps the one
        /// remembered before.
        /// </summary>
        private HostReply Load(HostRequest request)
        {
            if (string.IsNullOrWhiteSpace(request.SolutionPath) || !File.Exists(request.SolutionPath))
                return Reply(request, false, $"方案文件不存在：{request.SolutionPath}");
            _solutionPath = request.SolutionPath;
            _procedureName = request.ProcedureName ?? _procedureName;
            _isSolutionLoaded = true;
            return Reply(request, true, $"方案已加载：{Path.GetFileName(_solutionPath)}（未安装视觉平台，流程不能运行）");
        }

        /// <summary>
        /// With a path, the solution is loaded first; if that fails, the load's failure is returned
        /// and the editor flag is left as it was.
        /// </summary>
        private HostReply ShowEditor(HostRequest request)
        {
            if (!string.IsNullOrWhiteSpace(request.SolutionPath))
            {
                HostReply loaded = Load(request);
                if (!loaded.Ok) return loaded;
            }
            return SetEditor(request, true);
        }

        private HostReply SetEditor(HostRequest request, bool visible)
        {
            _isEditorVisible = visible;
            return Reply(request, true, visible ? "编辑器已显示（未安装视觉平台，无编辑器窗口）" : "编辑器已隐藏");
        }

        /// <summary>
        /// Run replies Ok true, since the request was understood, but Succeeded false with empty
        /// outputs. The procedure named in the request wins; otherwise the remembered one is used,
        /// which is empty if no load gave one.
        /// </summary>
        private HostReply Run(HostRequest request)
        {
            if (!_isSolutionLoaded) return NotLoaded(request);
            string procedureName = string.IsNullOrWhiteSpace(request.ProcedureName) ? _procedureName : request.ProcedureName;
            return Reply(request, true, $"未安装 VisionMaster 视觉平台，流程 {procedureName} 无法运行") with
            {
                Succeeded = false,
                ProcedureName = procedureName,
                Outputs = new Dictionary<string, object>(),
            };
        }

        private HostReply NotLoaded(HostRequest request) => Reply(request, false, "VisionMaster 方案尚未加载");

        /// <summary>
        /// Every reply carries the current state, IsRunning true and this process's id, so the
        /// adapter can refresh its view from any answer.
        /// </summary>
        private HostReply Reply(HostRequest request, bool ok, string message)
            => new(request.Id, ok, message, true, _isSolutionLoaded, _isEditorVisible, Environment.ProcessId, _solutionPath);
    }
}
