/*
 * Wraps the MVS camera SDK behind ICameraAdapter so callers can list GigE and USB3 cameras, open
 * one with fixed exposure, gain and trigger settings, pull single frames, and close it again. The
 * stateful calls (connect, disconnect, trigger, dispose) queue on one semaphore and run the
 * blocking SDK work on Task.Run, so the camera handle and grab flag are only touched by one caller
 * at a time. VeldedorSdkDiagnostics searches app-relative folders, configured paths and fixed
 * default folders for the native MVS runtime, the VisionMaster SDK and runtime, its client and
 * host executables, and .sol solution files. It also copies solutions into a per-user local
 * folder. Every SDK failure surfaces as a VeldedorSdkException carrying the operation name and the
 * hex error code.
 */
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;
using MvCamCtrl.NET;

namespace Dravavik.Supervisor.Veldedor;

/// <summary>通过官方 MVS .NET SDK 访问海康 GigE / USB3 Vision 相机。</summary>
public sealed class VeldedorMvsCameraAdapter : ICameraAdapter, IAsyncDisposable
{
    /// <summary>
    /// One permit, so ConnectAsync, DisconnectAsync, TriggerAsync and DisposeAsync run strictly one
    /// after another; EnumerateAsync does not take it.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Set only after a connect fully succeeds and cleared by every disconnect, so TriggerCore
    /// treats null as not connected.
    /// </summary>
    private CameraConnectionOptions? _options;
    private CCamera? _camera;
    /// <summary>
    /// True only between a successful StartGrabbing and the next StopGrabbing; DisconnectCore reads
    /// it to decide whether to stop the stream first.
    /// </summary>
    private bool _isGrabbing;

    public VeldedorMvsCameraAdapter()
    {
        // Runs before any SDK call so the native runtime folder is already on PATH when the native
        // library is first loaded.
        VeldedorSdkDiagnostics.PrepareMvsRuntime();
    }

    public string DriverName => "Hikrobot.MVS";

    /// <summary>
    /// The managed-SDK half is the constant true, so in practice this reflects only whether
    /// MvCameraControl.dll was found in one of the runtime folders.
    /// </summary>
    public bool IsSdkAvailable => VeldedorSdkDiagnostics.IsMvsManagedSdkLinked && VeldedorSdkDiagnostics.IsMvsRuntimeInstalled;

    /// <summary>
    /// Asks the SDK on every read rather than caching, so a camera that drops off the network reads
    /// false even though _camera is still set.
    /// </summary>
    public bool IsConnected => _camera?.IsDeviceConnected() == true;

    /// <summary>
    /// Runs outside the gate, so it can list devices while another call is connecting or
    /// triggering.
    /// </summary>
    public Task<IReadOnlyList<CameraDeviceDescriptor>> EnumerateAsync(CancellationToken cancellationToken = default)
        => Task.Run<IReadOnlyList<CameraDeviceDescriptor>>(EnumerateCore, cancellationToken);

    public async Task ConnectAsync(CameraConnectionOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(options);
        // The token only cancels the wait for the gate and the start of each Task.Run; an SDK call
        // that has begun runs to completion.
        await _gate.WaitAsync(cancellationToken);
        try
        {
            // Always tears down any current camera first, so reconnecting with new options never
            // leaves a second handle open; if ConnectCore then fails, the adapter ends up
            // disconnected with _options null.
            await Task.Run(DisconnectCore, cancellationToken);
            await Task.Run(() => ConnectCore(options), cancellationToken);
            // Stored only after ConnectCore returns, so a failed connect never leaves stale
            // options for TriggerCore.
            _options = options;
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task DisconnectAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            await Task.Run(DisconnectCore, cancellationToken);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Holds the gate for the whole trigger-and-fetch, so a concurrent disconnect waits until the
    /// frame buffer has been copied and released.
    /// </summary>
    public async Task<CameraFrame> TriggerAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            cancellationToken.ThrowIfCancellationRequested();
            return await Task.Run(TriggerCore, cancellationToken);
        }
        finally
        {
            _gate.Release();
        }
    }

    public async ValueTask DisposeAsync()
    {
        await _gate.WaitAsync();
        // Disconnects under the gate, then disposes the gate itself, so any later call on this
        // adapter throws ObjectDisposedException from the semaphore.
        try { await Task.Run(DisconnectCore); }
        finally { _gate.Release(); _gate.Dispose(); }
    }

    private IReadOnlyList<CameraDeviceDescriptor> EnumerateCore()
    {
        EnsureSdkAvailable();
        List<CCameraInfo> devices = [];
        // The device-type mask is the bitwise OR of the GigE and USB flags, so both transports are
        // listed in one call; an empty result is not an error here.
        EnsureSuccess(CSystem.EnumDevices((uint)(CSystem.MV_GIGE_DEVICE | CSystem.MV_USB_DEVICE), ref devices), "枚举海康相机");
        return devices.Select(ToDescriptor).ToArray();
    }

    private void ConnectCore(CameraConnectionOptions options)
    {
        EnsureSdkAvailable();
        List<CCameraInfo> devices = [];
        EnsureSuccess(CSystem.EnumDevices((uint)(CSystem.MV_GIGE_DEVICE | CSystem.MV_USB_DEVICE), ref devices), "枚举海康相机");
        if (devices.Count == 0)
            throw new VeldedorSdkException("MVS 未发现 GigE 或 USB 相机，请检查供电、网卡和 MVS 中的设备状态。");

        // A blank serial picks the first listed device; otherwise the serial must match
        // case-insensitively, and a device whose type is neither GigE nor USB has an empty serial
        // and never matches.
        CCameraInfo? selected = string.IsNullOrWhiteSpace(options.SerialNumber)
            ? devices[0]
            : devices.FirstOrDefault(device => string.Equals(GetSerialNumber(device), options.SerialNumber, StringComparison.OrdinalIgnoreCase));
        if (selected is null)
            throw new VeldedorSdkException($"未找到序列号为 {options.SerialNumber} 的海康相机。");

        // Assigned before the try so the catch can close and destroy this same instance if any
        // later step fails.
        _camera = new CCamera();
        EnsureSuccess(_camera.CreateHandle(ref selected), "创建相机句柄");
        try
        {
            EnsureSuccess(_camera.OpenDevice(), "打开相机");
            // Packet-size tuning applies only to GigE devices; a result of zero or less from the
            // SDK is skipped rather than written.
            if (selected.nTLayerType == CSystem.MV_GIGE_DEVICE)
            {
                int packetSize = _camera.GIGE_GetOptimalPacketSize();
                if (packetSize > 0)
                    EnsureSuccess(_camera.SetIntValue("GevSCPSPacketSize", packetSize), "设置 GigE 最佳包大小");
            }

            // The return codes of these two writes are not checked, so a camera lacking the auto
            // nodes still connects; auto modes are turned off before the manual exposure and gain
            // are written.
            _camera.SetEnumValue("ExposureAuto", (uint)MV_CAM_EXPOSURE_AUTO_MODE.MV_EXPOSURE_AUTO_MODE_OFF);
            _camera.SetEnumValue("GainAuto", (uint)MV_CAM_GAIN_MODE.MV_GAIN_MODE_OFF);
            // The options values are narrowed to float because the SDK float setter takes float.
            EnsureSuccess(_camera.SetFloatValue("ExposureTime", (float)options.ExposureMicroseconds), "设置曝光时间");
            EnsureSuccess(_camera.SetFloatValue("Gain", (float)options.Gain), "设置增益");
            // With SoftwareTrigger off the camera free-runs, and TriggerCore simply waits for the
            // next frame instead of sending a command.
            EnsureSuccess(_camera.SetEnumValue("TriggerMode", options.SoftwareTrigger ? (uint)MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_ON : (uint)MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_OFF), "设置触发模式");
            if (options.SoftwareTrigger)
                EnsureSuccess(_camera.SetEnumValue("TriggerSource", (uint)MV_CAM_TRIGGER_SOURCE.MV_TRIGGER_SOURCE_SOFTWARE), "设置软件触发源");

            EnsureSuccess(_camera.StartGrabbing(), "开始采集");
            // Set only after StartGrabbing succeeds, so a failure anywhere above leaves it false.
            _isGrabbing = true;
        }
        catch
        {
            // Cleans up the partly opened camera and rethrows the original exception, leaving
            // _camera null so IsConnected reads false.
            _camera.CloseDevice();
            _camera.DestroyHandle();
            _camera = null;
            throw;
        }
    }

    private CameraFrame TriggerCore()
    {
        // Re-checks everything under the gate because a disconnect or failed connect may have run
        // since the caller last looked.
        if (_camera is null || !IsConnected || !_isGrabbing || _options is null)
            throw new InvalidOperationException("海康相机尚未连接并开始采集。");

        // 仅在软件触发模式下下发软件触发命令，非软触发模式下跳过。
        if (_options.SoftwareTrigger)
            EnsureSuccess(_camera.SetCommandValue("TriggerSoftware"), "执行软件触发");
        CFrameout frame = new();
        // Blocks up to FrameTimeoutMilliseconds; on timeout or any other error the non-OK code
        // becomes a VeldedorSdkException and no buffer is freed, since none was obtained.
        EnsureSuccess(_camera.GetImageBuffer(ref frame, _options.FrameTimeoutMilliseconds), "获取相机图像");
        try
        {
            byte[] image = frame.Image.ImageData ?? [];
            // Copies the smaller of the reported frame length and the array length, e.g. FrameLen
            // 5000 with a 4096-byte array copies 4096; the min never exceeds an int array length,
            // so the checked cast cannot overflow.
            int byteCount = checked((int)Math.Min(frame.Image.FrameLen, (uint)image.Length));
            // A private copy is made so the returned frame stays valid after the SDK buffer is
            // handed back in the finally block.
            byte[] pixels = image.AsSpan(0, byteCount).ToArray();
            return new CameraFrame(
                pixels,
                frame.Image.Width,
                frame.Image.Height,
                frame.Image.PixelType.ToString(),
                frame.FrameSpec.FrameNum,
                DateTimeOffset.Now,
                frame.FrameSpec.ExposureTime,
                frame.FrameSpec.Gain);
        }
        finally
        {
            // Returns the buffer to the SDK whether building the frame succeeded or threw.
            _camera.FreeImageBuffer(ref frame);
        }
    }

    private void DisconnectCore()
    {
        // Safe to call repeatedly; with no camera it only clears the options.
        if (_camera is not null)
        {
            if (_isGrabbing)
            {
                _camera.StopGrabbing();
                _isGrabbing = false;
            }

            _camera.CloseDevice();
            _camera.DestroyHandle();
            _camera = null;
        }
        // Cleared even when no camera was open, so the next TriggerCore fails the precondition
        // check until a connect succeeds.
        _options = null;
    }

    private void EnsureSdkAvailable()
    {
        if (!IsSdkAvailable)
            throw MissingSdkException();
    }

    /// <summary>
    /// The message lists both default folders so the user can see where the SDK was expected.
    /// </summary>
    private static VeldedorSdkException MissingSdkException()
        => new("未找到完整的海康 MVS x64 SDK。请安装 MVS SDK Runtime，并通过 HikrobotMvsSdkDir MSBuild 属性指定 MvCamCtrl.Net.dll。\n"
             + $"默认托管 SDK：{VeldedorSdkDiagnostics.DefaultMvsManagedSdkDirectory}\n"
             + $"默认原生运行时：{VeldedorSdkDiagnostics.DefaultMvsRuntimeDirectory}");

    private static void EnsureSuccess(int result, string operation)
    {
        // The code prints as eight hex digits, so a negative int shows its two's-complement form,
        // e.g. -1 becomes 0xFFFFFFFF.
        if (result != CErrorDefine.MV_OK)
            throw new VeldedorSdkException($"{operation}失败，MVS 错误码：0x{result:X8}。");
    }

    /// <summary>
    /// The serial fills both of the first two descriptor fields; GigE devices report their current
    /// IP as the last field and USB devices their device GUID.
    /// </summary>
    private static CameraDeviceDescriptor ToDescriptor(CCameraInfo device)
    {
        string serial = GetSerialNumber(device);
        return device switch
        {
            CGigECameraInfo gige => new(
                serial, serial, gige.chModelName, gige.UserDefinedName, "GigE", ToIpAddress(gige.nCurrentIp)),
            CUSBCameraInfo usb => new(
                serial, serial, usb.chModelName, usb.UserDefinedName, "USB3", usb.chDeviceGUID),
            _ => new(serial, serial, "Unknown", string.Empty, "Unknown", string.Empty)
        };
    }

    /// <summary>
    /// Used both for descriptors and for matching the configured serial, so both paths see the same
    /// empty string for other device types.
    /// </summary>
    private static string GetSerialNumber(CCameraInfo device)
        => device switch
        {
            CGigECameraInfo gige => gige.chSerialNumber,
            CUSBCameraInfo usb => usb.chSerialNumber,
            _ => string.Empty
        };

    private static string ToIpAddress(uint ip)
        => $"{(ip >> 24) & 0xff}.{(ip >> 16) & 0xff}.{(ip >> 8) & 0xff}.{ip & 0xff}";
}

/// <summary>检测随程序发布的海康 MVS 与视觉大师 SDK。</summary>
public static class VeldedorSdkDiagnostics
{
    /// <summary>海康 MVS 官方 .NET SDK 中的 AnyCPU 托管程序集目录。</summary>
    public const string DefaultMvsManagedSdkDirectory = @"C:\Program Files (x86)\MVS\Development\DotNet\AnyCpu";
    /// <summary>MVS 完整安装中的原生运行时目录。</summary>
    public const string DefaultMvsRuntimeDirectory = @"C:\Program Files (x86)\Common Files\MVS\Runtime\Win64_x64";
    /// <summary>视觉大师官方 .NET SDK 程序集目录。</summary>
    public const string DefaultVisionMasterSdkDirectory = @"D:\visionmaster\VisionMaster4.3.0\Development\V4.x\ComControls\Assembly";
    /// <summary>视觉大师桌面客户端和公共运行时目录。</summary>
    public const string DefaultVisionMasterRuntimeDirectory = @"D:\visionmaster\VisionMaster4.3.0\Applications\PublicFile\x64";

    /// <summary>海康 MVS 托管 SDK 是否已作为程序集引用链接。</summary>
    public static bool IsMvsManagedSdkLinked => true;

    /// <summary>随程序发布或本机安装的海康 MVS 运行时是否存在。</summary>
    public static bool IsMvsRuntimeInstalled => FindMvsRuntimeDirectory() is not null;

    /// <summary>查找包含 MvCameraControl.dll 的海康 MVS 原生运行时目录。</summary>
    public static string? FindMvsRuntimeDirectory()
    {
        // The first folder that holds MvCameraControl.dll wins, checked in the listed order; null
        // when none has it.
        return new[]
        {
            // 应用级随包目录优先，便于为单个程序提供独立的正确海康运行时。
            Path.Combine(AppContext.BaseDirectory, "vision", "MVS", "Runtime", "Win64_x64"),
            Path.Combine(AppContext.BaseDirectory, "vendor", "vision", "MVS", "Runtime", "Win64_x64"),
            DefaultMvsRuntimeDirectory,
        }.FirstOrDefault(path => File.Exists(Path.Combine(path, "MvCameraControl.dll")));
    }

    /// <summary>将海康 MVS 原生运行时目录加入当前进程的 PATH。</summary>
    public static void PrepareMvsRuntime()
    {
        // Does nothing when no runtime folder is found, leaving PATH unchanged.
        string? directory = FindMvsRuntimeDirectory();
        if (directory is not null) AddToProcessPath(directory);
    }

    /// <summary>从显式路径、随包目录或便携目录中定位视觉大师官方 SDK。</summary>
    /// <param name="configuredDirectory">可配置的 SDK 程序集、文件或目录。</param>
    /// <returns>首个存在的视觉大师 SDK 程序集完整路径；没有找到时返回 null。</returns>
    public static string? FindVisionMasterAssembly(string? configuredDirectory)
    {
        // A configured path that is itself VM.PlatformSDKCS.dll is returned directly as a full
        // path without searching.
        bool hasConfiguredDirectory = !string.IsNullOrWhiteSpace(configuredDirectory);
        if (hasConfiguredDirectory && File.Exists(configuredDirectory)
            && string.Equals(Path.GetFileName(configuredDirectory), "VM.PlatformSDKCS.dll", StringComparison.OrdinalIgnoreCase))
        {
            return Path.GetFullPath(configuredDirectory!);
        }

        // The configured path joins the search only when it has no extension, so a configured path
        // to some other file is ignored here.
        List<string?> searchRoots =
        [
            hasConfiguredDirectory && !Path.HasExtension(configuredDirectory)
                ? ResolvePath(configuredDirectory!)
                : null,
            GetBundledVisionMasterSdkDirectory(),
            Path.Combine(AppContext.BaseDirectory, "vendor", "vision", "VisionMaster", "Development", "V4.x", "ComControls", "Assembly"),
            Path.Combine(AppContext.BaseDirectory, "vision", "VisionMaster", "Development", "V4.x", "ComControls", "Assembly"),
        ];
        // The fixed default folder is searched only when nothing was configured, so an explicit
        // setting is never silently overridden by it.
        if (!hasConfiguredDirectory)
            searchRoots.Add(DefaultVisionMasterSdkDirectory);

        // Blank and missing folders are dropped, and duplicates are removed case-insensitively
        // before each folder is tried in order.
        foreach (string directory in searchRoots.Where(path => !string.IsNullOrWhiteSpace(path)
                                                              && Directory.Exists(path)).Distinct(StringComparer.OrdinalIgnoreCase)!)
        {
            string candidate = Path.Combine(directory, "VM.PlatformSDKCS.dll");
            if (File.Exists(candidate))
                return candidate;

            // Some bundled layouts keep the managed assembly inside a nested folder.
            string? nested = Directory.EnumerateFiles(directory, "VM.PlatformSDKCS.dll", SearchOption.AllDirectories).FirstOrDefault();
            // A match anywhere below the folder is accepted, and the first file enumerated is
            // returned.
            if (nested is not null)
                return nested;
        }

        return null;
    }

    /// <summary>定位压缩包自带的 MVS 托管 SDK 目录。</summary>
    public static string GetBundledMvsManagedDirectory()
    {
        // Prefers the vision folder only when the managed DLL is actually there; otherwise it
        // returns the vendor path without checking it exists.
        string movedDirectory = Path.Combine(AppContext.BaseDirectory, "vision", "MVS", "Development", "DotNet", "AnyCpu");
        if (File.Exists(Path.Combine(movedDirectory, "MvCamCtrl.Net.dll")))
            return movedDirectory;

        return Path.Combine(AppContext.BaseDirectory, "vendor", "vision", "MVS", "Development", "DotNet", "AnyCpu");
    }

    /// <summary>定位压缩包自带的 MVS x64 原生运行时目录。</summary>
    public static string GetBundledMvsRuntimeDirectory()
    {
        // Same rule as the managed folder: the vision path only if MvCameraControl.dll is present,
        // else the unchecked vendor path.
        string movedDirectory = Path.Combine(AppContext.BaseDirectory, "vision", "MVS", "Runtime", "Win64_x64");
        if (File.Exists(Path.Combine(movedDirectory, "MvCameraControl.dll")))
            return movedDirectory;

        return Path.Combine(AppContext.BaseDirectory, "vendor", "vision", "MVS", "Runtime", "Win64_x64");
    }

    /// <summary>定位压缩包自带的视觉大师 AnyCPU SDK 目录。</summary>
    public static string GetBundledVisionMasterSdkDirectory()
        => Path.Combine(AppContext.BaseDirectory, "vision-host");

    /// <summary>定位随产品提取出的视觉大师完整 X64 桌面客户端与公共运行目录。</summary>
    public static string? FindVisionMasterRuntimeDirectory(string? configuredDirectory)
    {
        List<string?> candidates = [];
        if (!string.IsNullOrWhiteSpace(configuredDirectory))
        {
            // Walks from the configured folder up to the drive root, adding
            // Applications\PublicFile\x64 under each level, e.g. C:\a\b yields C:\a\b\...,
            // C:\a\..., C:\....
            for (DirectoryInfo? directory = new(ResolvePath(configuredDirectory)); directory is not null; directory = directory.Parent)
                candidates.Add(Path.Combine(directory.FullName, "Applications", "PublicFile", "x64"));
        }

        // The fixed default comes before the bundled folders, so an installed copy there takes
        // precedence over bundled ones.
        candidates.Add(DefaultVisionMasterRuntimeDirectory);
        candidates.Add(Path.Combine(AppContext.BaseDirectory, "vendor", "vision", "VisionMaster", "Applications", "PublicFile", "x64"));
        candidates.Add(Path.Combine(AppContext.BaseDirectory, "vendor", "vision", "VisionMaster", "Applications", "myLibs"));
        candidates.Add(Path.Combine(AppContext.BaseDirectory, "vision", "VisionMaster", "Applications", "PublicFile", "x64"));
        candidates.Add(Path.Combine(AppContext.BaseDirectory, "vision", "VisionMaster", "Applications", "myLibs"));
        // The configured folder itself is tried last, and only when it has no extension.
        if (!string.IsNullOrWhiteSpace(configuredDirectory) && !Path.HasExtension(configuredDirectory))
            candidates.Add(ResolvePath(configuredDirectory));

        // A folder qualifies if it holds either VM.Core.dll or VM.PlatformSDKCS.dll; the result is
        // a full path.
        return candidates.Where(path => !string.IsNullOrWhiteSpace(path) && Directory.Exists(path))
            .Select(path => Path.GetFullPath(path!))
            .FirstOrDefault(path => File.Exists(Path.Combine(path, "VM.Core.dll"))
                || File.Exists(Path.Combine(path, "VM.PlatformSDKCS.dll")));
    }

    /// <summary>定位视觉大师客户端的 `Applications\VisionMaster.exe`。</summary>
    public static string? FindVisionMasterExecutable(string? configuredDirectory)
        => (string.IsNullOrWhiteSpace(configuredDirectory)
                ? new[]
                {
                    Path.Combine(AppContext.BaseDirectory, "vision", "VisionMaster"),
                    Path.Combine(AppContext.BaseDirectory, "vendor", "vision", "VisionMaster"),
                    @"D:\visionmaster\VisionMaster4.3.0"
                }
                : new[] { ResolvePath(configuredDirectory) })
        .Where(path => !string.IsNullOrWhiteSpace(path) && Directory.Exists(path))
        .Select(path => Path.Combine(Path.GetFullPath(path), "Applications", "VisionMaster.exe"))
        .FirstOrDefault(File.Exists);

    /// <summary>
    /// 定位包含完整桌面客户端运行文件的视觉大师根目录。
    /// 返回值是视觉大师客户端根目录，而不是把 SDK 程序集或宿主 DLL 当作应用程序。
    /// </summary>
    /// <param name="configuredDirectory">可配置的视觉大师根目录。</param>
    public static string? FindVisionMasterInstallDirectory(string? configuredDirectory)
        => new[]
        {
            string.IsNullOrWhiteSpace(configuredDirectory) || Path.HasExtension(configuredDirectory)
                ? null
                : ResolvePath(configuredDirectory),
            Path.Combine(AppContext.BaseDirectory, "vision", "VisionMaster"),
            Path.Combine(AppContext.BaseDirectory, "vendor", "vision", "VisionMaster"),
            @"D:\visionmaster\VisionMaster4.3.0"
        }.Where(path => !string.IsNullOrWhiteSpace(path)).Select(path => Path.GetFullPath(path!))
        .FirstOrDefault(IsVisionMasterEditorRuntimeComplete);

    /// <summary>完整桌面客户端运行所必须存在的配置、样式和基础模块。</summary>
    public static bool IsVisionMasterEditorRuntimeComplete(string? installDirectory)
    {
        // Every file in VisionMasterEditorRuntimeFiles must exist under the folder; a blank folder
        // is rejected without touching the disk.
        return !string.IsNullOrWhiteSpace(installDirectory)
            && VisionMasterEditorRuntimeFiles.All(relativePath => File.Exists(Path.Combine(installDirectory, relativePath)));
    }

    /// <summary>定位随产品发布的隔离 .NET 4.8 视觉宿主可执行文件。</summary>
    public static string? FindVisionMasterHostExecutable()
        => new[]
        {
            Path.Combine(AppContext.BaseDirectory, "vision-host", "Dravavik.Supervisor.VisionMasterHost.exe"),
            Path.Combine(AppContext.BaseDirectory, "Dravavik.Supervisor.VisionMasterHost.exe"),
            Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..",
                "Dravavik.Supervisor.VisionMasterHost", "bin", "x64", "Debug", "net48", "Dravavik.Supervisor.VisionMasterHost.exe")),
            Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..",
                "Dravavik.Supervisor.VisionMasterHost", "bin", "x64", "Release", "net48", "Dravavik.Supervisor.VisionMasterHost.exe"))
        }.FirstOrDefault(File.Exists);

    /// <summary>解析可由客户端打开的方案路径。</summary>
    /// <returns>方案文件完整路径；找不到合格的方案文件时返回 null。</returns>
    public static string? ResolveVisionMasterSolutionPath(string? configuredPath)
    {
        List<string> candidates = [];
        string? configuredFileName = null;
        // A configured path that Path APIs reject is skipped by the empty catch, leaving only the
        // folder scan below.
        if (!string.IsNullOrWhiteSpace(configuredPath))
        {
            try
            {
                configuredFileName = Path.GetFileName(configuredPath);
                candidates.Add(ResolvePath(configuredPath));
            }
            catch { }
        }

        string localSolutions = GetLocalVisionMasterSolutionDirectory();
        string bundledSolutions = Path.Combine(AppContext.BaseDirectory, "solutions");
        // The configured file name is also looked for in the local and bundled solution folders,
        // so a bare name like "line.sol" still resolves.
        if (!string.IsNullOrWhiteSpace(configuredFileName))
        {
            candidates.Add(Path.Combine(localSolutions, configuredFileName));
            candidates.Add(Path.Combine(bundledSolutions, configuredFileName));
        }

        // Only existing files with a .sol extension count, and the configured path itself is
        // checked first.
        string? explicitSolution = candidates.Distinct(StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault(path => File.Exists(path) && string.Equals(Path.GetExtension(path), ".sol", StringComparison.OrdinalIgnoreCase));
        if (explicitSolution is not null) return Path.GetFullPath(explicitSolution);

        foreach (string root in new[] { localSolutions, bundledSolutions })
        {
            if (!Directory.Exists(root)) continue;
            // Reads at most two entries: exactly one .sol in a folder is returned, while two or
            // more are ambiguous and that folder is skipped for the next one.
            string[] solutions = Directory.EnumerateFiles(root, "*.sol", SearchOption.TopDirectoryOnly)
                .Take(2)
                .ToArray();
            if (solutions.Length == 1)
                return Path.GetFullPath(solutions[0]);
        }

        return null;
    }

    /// <summary>将用户选择的 `.sol` 方案文件原样导入到应用本地方案目录。</summary>
    public static string ImportVisionMasterSolution(string sourcePath)
        => ImportVisionMasterSolutionAsync(sourcePath).GetAwaiter().GetResult();

    /// <summary>将用户选择的 `.sol` 方案文件原样导入到应用本地方案目录，并支持取消校验等待。</summary>
    public static async Task<string> ImportVisionMasterSolutionAsync(string sourcePath,
        CancellationToken cancellationToken = default)
    {
        // Rejects a missing file before the extension check, so a nonexistent path gives
        // FileNotFoundException even if it has another extension.
        if (string.IsNullOrWhiteSpace(sourcePath) || !File.Exists(sourcePath))
            throw new FileNotFoundException("VisionMaster 方案文件不存在。", sourcePath);
        if (!string.Equals(Path.GetExtension(sourcePath), ".sol", StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("只能导入 VisionMaster .sol 方案文件。");

        string source = Path.GetFullPath(sourcePath);
        string localDirectory = GetLocalVisionMasterSolutionDirectory();
        Directory.CreateDirectory(localDirectory);
        string destination = Path.Combine(localDirectory, Path.GetFileName(source));
        // Importing a file that already sits in the local folder returns at once with no copy and
        // no lock.
        if (string.Equals(source, destination, StringComparison.OrdinalIgnoreCase)) return destination;

        // One static semaphore for the whole process, so two imports never write the same
        // temporary file at the same time.
        await SolutionCopyGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            FileInfo sourceInfo = new(source);
            FileInfo destinationInfo = new(destination);
            // Copies only when the destination is missing, differs in length, or is older; an
            // equal-sized destination with the same or newer time is kept.
            if (!destinationInfo.Exists || destinationInfo.Length != sourceInfo.Length
                || destinationInfo.LastWriteTimeUtc < sourceInfo.LastWriteTimeUtc)
            {
                // Writes to a side file first so a failed or cancelled copy never leaves a
                // half-written .sol at the destination.
                string temporary = destination + ".tmp";
                try
                {
                    await using (FileStream sourceStream = new(source, FileMode.Open, FileAccess.Read,
                        FileShare.Read, 1024 * 1024, FileOptions.SequentialScan | FileOptions.Asynchronous))
                    await using (FileStream destinationStream = new(temporary, FileMode.Create, FileAccess.Write,
                        FileShare.None, 1024 * 1024, FileOptions.SequentialScan | FileOptions.Asynchronous))
                    {
                        await sourceStream.CopyToAsync(destinationStream, 1024 * 1024, cancellationToken).ConfigureAwait(false);
                        await destinationStream.FlushAsync(cancellationToken).ConfigureAwait(false);
                    }
                }
                catch
                {
                    // Removes the partial temporary file, ignoring any error from that, then
                    // rethrows the copy failure.
                    try { File.Delete(temporary); } catch { }
                    throw;
                }

                // Replaces any existing destination only after the full copy has been written and
                // flushed.
                File.Move(temporary, destination, overwrite: true);
                // Copies the source time onto the destination so the next import with an unchanged
                // source sees equal length and time and skips the copy.
                File.SetLastWriteTimeUtc(destination, sourceInfo.LastWriteTimeUtc);
            }
        }
        finally
        {
            SolutionCopyGate.Release();
        }

        return destination;
    }

    /// <summary>确保至少有一个原始 `.sol` 方案文件可用。</summary>
    public static string EnsureLocalVisionMasterSolution(string? configuredPath)
        => ImportVisionMasterSolution(ResolveVisionMasterSolutionPath(configuredPath)
                                     ?? throw new FileNotFoundException(
                                         "VisionMaster 方案文件不存在，请导入有效的 .sol 文件。"));

    /// <summary>异步确保至少有一个原始 `.sol` 方案文件可用，并支持取消等待写入锁。</summary>
    public static async Task<string> EnsureLocalVisionMasterSolutionAsync(string? configuredPath,
        CancellationToken cancellationToken = default)
        => await ImportVisionMasterSolutionAsync(ResolveVisionMasterSolutionPath(configuredPath)
                ?? throw new FileNotFoundException(
                    "VisionMaster 方案文件不存在，请导入有效的 .sol 文件。"), cancellationToken)
            .ConfigureAwait(false);

    /// <summary>用户可写的 VisionMaster 方案目录，也是运行期唯一使用的目录。</summary>
    public static string GetLocalVisionMasterSolutionDirectory()
        => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "DRAVAVIK", "Supervisor", "solutions");

    /// <summary>
    /// Relative paths are taken from the application base folder, not from the current working
    /// folder.
    /// </summary>
    private static string ResolvePath(string path)
        => Path.IsPathRooted(path) ? path : Path.Combine(AppContext.BaseDirectory, path);

    private static void AddToProcessPath(string directory)
    {
        string path = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
        // Skips the change when the folder is already on PATH, compared case-insensitively, so
        // repeated construction does not grow PATH.
        if (!path.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries)
            .Any(entry => string.Equals(entry, directory, StringComparison.OrdinalIgnoreCase)))
        {
            // Puts the folder first so it is searched before other entries; the change affects
            // only this process's environment.
            Environment.SetEnvironmentVariable("PATH", $"{directory}{Path.PathSeparator}{path}");
        }
    }

    /// <summary>
    /// Static so it guards imports from every caller in the process, not per instance.
    /// </summary>
    private static readonly SemaphoreSlim SolutionCopyGate = new(1, 1);
    /// <summary>
    /// The files IsVisionMasterEditorRuntimeComplete requires, relative to the install root that
    /// FindVisionMasterInstallDirectory checks.
    /// </summary>
    private static readonly string[] VisionMasterEditorRuntimeFiles =
    [
        Path.Combine("Applications", "VisionMaster.exe"),
        Path.Combine("Applications", "myLibs", "GlobalToolResource", "GlobalToolItems.xml"),
        Path.Combine("Applications", "myLibs", "FrontendUI.WPF", "Config", "App.Config.xaml"),
        Path.Combine("Applications", "myLibs", "Apps.Style.dll"),
        Path.Combine("Applications", "myLibs", "FrontendUI.WPF.dll"),
        Path.Combine("Applications", "Server", "PlatformManager.dll"),
        Path.Combine("Applications", "ModuleProxy", "ModuleProxyConfiguration.ini"),
    ];
}

/// <summary>
/// Thrown by the adapter for a missing SDK, no or unmatched devices, and any SDK call that does not
/// return MV_OK.
/// </summary>
public sealed class VeldedorSdkException : Exception
{
    public VeldedorSdkException(string message)
        : base(message)
    {
    }

    public VeldedorSdkException(string message, Exception? innerException)
        : base(message, innerException)
    {
    }
}
