/*
 * Round-trips AppSettings through JsonSettingsRepository on a real temporary file. A first load
 * with no file writes the defaults at configuration version 12. An unversioned file with a Modbus
 * TCP PLC is migrated to the serial RTU driver and rewritten without unknown keys. A file already
 * at the current version keeps a TCP driver and is left untouched on load.
 */
using Dravavik.Supervisor.Domain;
using Dravavik.Supervisor.Infrastructure;

namespace Dravavik.Supervisor.Tests;

public sealed class JsonSettingsRepositoryTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own temporary folder, and
    /// Dispose deletes it recursively.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("supervisor-settings-").FullName;
    /// <summary>
    /// The nested directory is never created beforehand, so the first load has to create it along
    /// with the file.
    /// </summary>
    private string SettingsPath => Path.Combine(_folder, "nested", "settings.json");

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public async Task First_load_writes_the_defaults_and_a_save_is_read_back()
    {
        var repository = new JsonSettingsRepository(SettingsPath);
        var settings = await repository.LoadAsync();
        Assert.True(File.Exists(SettingsPath));
        Assert.Equal(12, settings.ConfigurationVersion);

        settings.StationName = "STATION-T";
        settings.AbProtocol.Port = 9100;
        await repository.SaveAsync(settings);
        var reloaded = await new JsonSettingsRepository(SettingsPath).LoadAsync();
        Assert.Equal(("STATION-T", 9100), (reloaded.StationName, reloaded.AbProtocol.Port));
    }

    [Fact]
    public async Task An_unversioned_tcp_file_migrates_to_the_serial_plc_and_drops_obsolete_keys()
    {
        // This test writes the file directly, so it must create the nested directory itself.
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
        await File.WriteAllTextAsync(SettingsPath, """
            { "Plc": { "Driver": "JMC101.ModbusTcp", "Address": "127.0.0.1", "Port": 502 },
              "PlcSerial": { "PortName": "COM7", "BaudRate": 9600, "DataBits": 8, "Parity": "Even", "StopBits": "One" },
              "ControlNetworkAddress": "192.168.3.10", "CustomerApiKey": "secret" }
            """);

        var settings = await new JsonSettingsRepository(SettingsPath).LoadAsync();

        // Migration switches the driver to JMC101.ModbusRtu, takes the PLC address from
        // PlcSerial's PortName COM7, sets the port to 0 and raises the version to 12.
        Assert.Equal((12, "JMC101.ModbusRtu", "COM7", 0), (settings.ConfigurationVersion, settings.Plc.Driver, settings.Plc.Address, settings.Plc.Port));
        Assert.Equal(("192.168.1.10", 9600), (settings.ControlNetworkAddress, settings.PlcSerial.BaudRate));
        // The on-disk text is checked, which proves the migrated settings were written back
        // without the unknown key.
        Assert.DoesNotContain("CustomerApiKey", await File.ReadAllTextAsync(SettingsPath));
    }

    [Fact]
    public async Task A_current_file_keeps_a_tcp_driver_and_is_not_rewritten()
    {
        var repository = new JsonSettingsRepository(SettingsPath);
        var settings = await repository.LoadAsync();
        settings.Plc = new DeviceEndpointSettings("JMC101.ModbusTcp", "127.0.0.1", 502);
        await repository.SaveAsync(settings);
        var written = File.GetLastWriteTimeUtc(SettingsPath);

        var reloaded = await repository.LoadAsync();

        Assert.Equal("JMC101.ModbusTcp", reloaded.Plc.Driver);
        // An unchanged last-write time shows that loading a current-version file does not save it
        // again.
        Assert.Equal(written, File.GetLastWriteTimeUtc(SettingsPath));
    }
}
