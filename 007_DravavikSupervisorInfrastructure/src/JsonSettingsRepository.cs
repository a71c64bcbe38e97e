/*
 * Reads and writes application settings as one JSON file, and migrates older layouts and
 * normalizes vision deployment paths on every load. Loading and saving share one semaphore, so a
 * load that also rewrites the file cannot overlap an explicit save. A load first inspects the raw
 * JSON for a version field and for keys of removed customer options. It then deserializes,
 * upgrades to version 12 when needed, fills missing sections and saves back only if something
 * changed. Saves go through a temporary file that then replaces the target.
 */
using System.Text.Json;
using System.IO;
using System.Linq;
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Infrastructure;

public sealed class JsonSettingsRepository : ISettingsRepository
{
    private readonly string _filePath;
    /// <summary>
    /// Not reentrant: code already holding it must call SaveCoreAsync, never SaveAsync, or it would
    /// wait on itself.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public JsonSettingsRepository(string filePath)
    {
        _filePath = filePath;
    }

    public async Task<AppSettings> LoadAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            return await LoadCoreAsync(cancellationToken);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Runs under the gate. With no file yet, normalized defaults are written out at once, so the
    /// file exists after the first load.
    /// </summary>
    private async Task<AppSettings> LoadCoreAsync(CancellationToken cancellationToken)
    {
        if (!File.Exists(_filePath))
        {
            var defaults = new AppSettings();
            NormalizeVisionDeploymentSettings(defaults);
            await SaveCoreAsync(defaults, cancellationToken);
            return defaults;
        }

        var json = await File.ReadAllTextAsync(_filePath, cancellationToken);
        using var document = JsonDocument.Parse(json);
        // Presence is checked on the raw document because the deserialized object cannot tell an
        // absent version from a default one.
        var hasConfigurationVersion = document.RootElement.TryGetProperty("ConfigurationVersion", out _);
        var hasRemovedCustomerBoundary =
            document.RootElement.TryGetProperty("PlcPowerRequestServer", out _)
            || document.RootElement.TryGetProperty("PowerSwitch", out _)
            || document.RootElement.TryGetProperty("PlcPowerRequestSerial", out _)
            || document.RootElement.TryGetProperty("PowerSwitchSerial", out _)
            || document.RootElement.TryGetProperty("CustomerApiListenUrl", out _)
            || document.RootElement.TryGetProperty("CustomerPowerCommandsEnabled", out _)
            || document.RootElement.TryGetProperty("CustomerApiKey", out _);
        var settings = JsonSerializer.Deserialize<AppSettings>(json, Options) ?? new AppSettings();
        var mustSave = false;
        // For example, a file at version 11, or at version 12 but still naming a driver containing
        // OverTcp, is migrated and saved. A version 12 file with a direct driver and none of the
        // removed keys skips migration.
        if (!hasConfigurationVersion || settings.ConfigurationVersion < 12 || hasRemovedCustomerBoundary
            || settings.Plc.Driver.Contains("OverTcp", StringComparison.OrdinalIgnoreCase))
        {
            MigrateToDirectPlcTopology(settings, !hasConfigurationVersion);
            mustSave = true;
        }
        settings.AbProtocol ??= new AbProtocolSettings();
        settings.PlcMotionParameters ??= new PlcMotionParameterSettings();
        // A null serial section gets the same COM1 values the migration uses and is flagged for
        // saving, unlike the two sections above, which are filled without forcing a save.
        if (settings.PlcSerial is null)
        {
            settings.PlcSerial = new SerialChannelSettings("COM1", 19200, 8, "None", "One");
            mustSave = true;
        }
        if (NormalizeVisionDeploymentSettings(settings))
        {
            mustSave = true;
        }
        if (mustSave)
        {
            await SaveCoreAsync(settings, cancellationToken);
        }
        return settings;
    }

    /// <summary>
    /// Forces both SDK directories to fixed packaged values, clears any install directory and
    /// repoints a solution path that no longer resolves. The return value tells the caller whether
    /// a save is needed.
    /// </summary>
    private static bool NormalizeVisionDeploymentSettings(AppSettings settings)
    {
        var vision = settings.Vision ?? new VeldedorVisionSettings();
        settings.Vision = vision;
        var changed = false;

        // MVS .NET/WPF 组件为 per-machine AnyCpu，避免 x64 宿主在 Wow6432Node 查找注册表。
        if (!string.Equals(vision.MvsSdkDirectory, @"vision\MVS\Development\DotNet\AnyCpu", StringComparison.OrdinalIgnoreCase))
        {
            vision.MvsSdkDirectory = @"vision\MVS\Development\DotNet\AnyCpu";
            changed = true;
        }
        if (!string.Equals(vision.VisionMasterSdkDirectory, "vision-host", StringComparison.OrdinalIgnoreCase))
        {
            vision.VisionMasterSdkDirectory = "vision-host";
            changed = true;
        }
        if (!string.IsNullOrWhiteSpace(vision.VisionMasterInstallDirectory))
        {
            vision.VisionMasterInstallDirectory = string.Empty;
            changed = true;
        }
        // 出厂包内随程序携带唯一解决方案。旧配置残留的路径不存在时迁移到包内路径。
        var packagedSolution = FindPackagedSolution(vision.SolutionPath);
        // A configured path that still exists is kept even when a packaged solution is found. For
        // example, a configured D:\old\line.sol that no longer exists, with solutions\line.sol
        // beside the executable, becomes the relative path solutions\line.sol.
        if (packagedSolution is not null && !PathExistsFromApplicationBase(vision.SolutionPath))
        {
            vision.SolutionPath = Path.GetRelativePath(AppContext.BaseDirectory, packagedSolution);
            changed = true;
        }
        return changed;
    }

    /// <summary>
    /// Prefers a file with the configured file name inside the solutions folder. Otherwise it
    /// returns a result only when that folder holds exactly one .sol file, and null for none or
    /// several.
    /// </summary>
    private static string? FindPackagedSolution(string configuredPath)
    {
        var directory = Path.Combine(AppContext.BaseDirectory, "solutions");
        if (!Directory.Exists(directory)) return null;
        if (!string.IsNullOrWhiteSpace(configuredPath))
        {
            try
            {
                var configured = Path.Combine(directory, Path.GetFileName(configuredPath));
                if (File.Exists(configured)) return configured;
            }
            catch
            {
                // 配置文件名不可识别时回退到唯一解决方案发现。
            }
        }
        // Take(2) is enough to tell one candidate from several without listing the whole folder.
        var candidates = Directory.EnumerateFiles(directory, "*.sol", SearchOption.TopDirectoryOnly).Take(2).ToArray();
        return candidates.Length == 1 ? candidates[0] : null;
    }

    private static bool PathExistsFromApplicationBase(string path)
    {
        if (string.IsNullOrWhiteSpace(path)) return false;
        try
        {
            // Relative paths are resolved against the application base directory, not the current
            // working directory.
            return File.Exists(Path.IsPathRooted(path) ? path : Path.Combine(AppContext.BaseDirectory, path));
        }
        catch
        {
            return false;
        }
    }

    public async Task SaveAsync(AppSettings settings, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(settings);
        await _gate.WaitAsync(cancellationToken);
        try
        {
            await SaveCoreAsync(settings, cancellationToken);
        }
        finally
        {
            _gate.Release();
        }
    }

    private async Task SaveCoreAsync(AppSettings settings, CancellationToken cancellationToken)
    {
        var directory = Path.GetDirectoryName(_filePath);
        if (!string.IsNullOrWhiteSpace(directory))
        {
            Directory.CreateDirectory(directory);
        }

        // 先写临时文件并刷新，再替换目标文件。直接写目标文件遇到断电时可能得到半截 JSON。
        var temporaryPath = _filePath + ".tmp";
        await using (var stream = new FileStream(temporaryPath, FileMode.Create, FileAccess.Write, FileShare.None))
        {
            await JsonSerializer.SerializeAsync(stream, settings, Options, cancellationToken);
            await stream.FlushAsync(cancellationToken);
        }
        // Because the file is replaced with overwrite, a crash before this move leaves the
        // previous file intact, with at most a stale .tmp beside it.
        File.Move(temporaryPath, _filePath, overwrite: true);
    }

    private static void MigrateToDirectPlcTopology(AppSettings settings, bool legacyWithoutVersion)
    {
        // Captured before being overwritten with 12, because the version-4 check below needs the
        // old value.
        var previousVersion = settings.ConfigurationVersion;
        settings.ConfigurationVersion = 12;
        settings.PlcSerial ??= new SerialChannelSettings("COM1", 19200, 8, "None", "One");
        settings.AbProtocol ??= new AbProtocolSettings();

        // 旧的 USR-TCP232 链路已被完全移除。真实 PLC 必须直接使用
        // 电脑 COM1；只有确认曾保存过旧厂商 TCP 连接时覆盖，保留用户已经修正的串口端口。
        if ((legacyWithoutVersion && settings.Plc.Driver.Equals("JMC101.ModbusTcp", StringComparison.OrdinalIgnoreCase))
            || settings.Plc.Driver.Contains("OverTcp", StringComparison.OrdinalIgnoreCase))
        {
            // Replaces the whole endpoint, so any other values of the old TCP endpoint are
            // dropped.
            settings.Plc = new DeviceEndpointSettings(
                "JMC101.ModbusRtu",
                settings.PlcSerial.PortName,
                0);
        }

        // Address and camera values are rewritten only for unversioned or pre-4 files, and only
        // when they are blank or hold one of the listed old values, so custom entries are kept.
        if (legacyWithoutVersion || previousVersion < 4)
        {
            if (string.IsNullOrWhiteSpace(settings.ControlNetworkAddress)
                || settings.ControlNetworkAddress == "192.168.3.10")
            {
                settings.ControlNetworkAddress = "192.168.1.10";
            }

            if (string.IsNullOrWhiteSpace(settings.Camera.Address)
                || settings.Camera.Address is "CAM-001" or "192.168.3.50")
            {
                settings.Camera.Address = "192.168.1.50";
            }

            // 旧演示配置中的相机驱动 Simulation 迁移到真实 GigE 驱动名称。
            if (string.IsNullOrWhiteSpace(settings.Camera.Driver)
                || settings.Camera.Driver.Equals("Simulation", StringComparison.OrdinalIgnoreCase))
            {
                settings.Camera.Driver = "Hikrobot.MVS";
            }
        }
    }

    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true
    };
}
