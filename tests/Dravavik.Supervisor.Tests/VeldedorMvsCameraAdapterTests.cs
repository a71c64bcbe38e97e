using Dravavik.Supervisor.Domain;
using Dravavik.Supervisor.Veldedor;

namespace Dravavik.Supervisor.Tests;

public sealed class VeldedorMvsCameraAdapterTests
{
    [Fact]
    public async Task With_no_camera_attached_enumerate_is_empty_and_connect_is_refused()
    {
        // The adapter looks for the native runtime in the bundled folder before any SDK call; an
        // empty file stands for it there.
        var runtime = Path.Combine(AppContext.BaseDirectory, "vision", "MVS", "Runtime", "Win64_x64");
        Directory.CreateDirectory(runtime);
        File.WriteAllBytes(Path.Combine(runtime, "MvCameraControl.dll"), []);
        await using var camera = new VeldedorMvsCameraAdapter();

        Assert.True(camera.IsSdkAvailable);
        Assert.Empty(await camera.EnumerateAsync());
        var refused = await Assert.ThrowsAsync<VeldedorSdkException>(
            () => camera.ConnectAsync(new CameraConnectionOptions(string.Empty, 3600, 2, 2000)));
        Assert.Contains("未发现", refused.Message);
        Assert.False(camera.IsConnected);
        await Assert.ThrowsAsync<InvalidOperationException>(() => camera.TriggerAsync());
    }
}
