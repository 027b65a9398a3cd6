/*
 * Tests the station services: layered config loading, PIN hash checks, Link process detection, USB
 * headset classification and network diagnostics. Each test builds its own inputs, such as a temp
 * folder, a child process, device entries or a loopback listener, and releases them when it ends.
 * The config tests read results through a second ConfigService instance, so the runtime overrides
 * must have reached disk and not only memory.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using ZalroZa.Models;
using ZalroZa.Services;

namespace ZalroZa.Tests;

public sealed class StationServicesTests
{
    [Fact]
    public void ConfigLayersDefaultsMainFileAndRuntimeFile()
    {
        using var temp = new TempDirectory();
        // The main file sets only some keys, so any key it omits, such as MetaLinkSetupUrl, must
        // fall back to the LauncherConfig default.
        temp.File(ConfigService.ConfigFileName, """
            { "supportUrl": "https://help.test", "enablePowerButtons": false,
              "headsetUsbHints": [], "vrSimPath": "C:\\Main\\Sim.exe", "stationId": "main" }
            """);
        var service = new ConfigService(temp.Path, new FileLogger(temp.Path));

        // Two separate override calls: the second must keep the VrSimPath written by the first.
        service.UpdateRuntimeOverrides(runtime => runtime.VrSimPath = @"D:\Sim\VR X-Ray Simulator.exe");
        service.UpdateRuntimeOverrides(runtime => runtime.MetaLinkPath = @"D:\Meta\OculusClient.exe");
        var config = new ConfigService(temp.Path, new FileLogger(temp.Path)).Load();

        Assert.Equal("https://help.test", config.SupportUrl);
        Assert.False(config.EnablePowerButtons);
        Assert.Empty(config.HeadsetUsbHints);
        // The runtime override wins over the main file's VrSimPath.
        Assert.Equal(@"D:\Sim\VR X-Ray Simulator.exe", config.VrSimPath);
        Assert.Equal(@"D:\Meta\OculusClient.exe", config.MetaLinkPath);
        Assert.Equal("main", config.StationId);
        Assert.Equal(new LauncherConfig().MetaLinkSetupUrl, config.MetaLinkSetupUrl);
    }

    [Fact]
    public void AMalformedMainConfigNamesTheFileButAMalformedRuntimeFileIsIgnoredAndRewritten()
    {
        using var temp = new TempDirectory();
        var path = temp.File(ConfigService.ConfigFileName, "{ broken");
        // A broken main file throws InvalidDataException, and the message must contain the file's
        // full path.
        var error = Assert.Throws<InvalidDataException>(() => new ConfigService(temp.Path, new FileLogger(temp.Path)).Load());
        Assert.Contains(path, error.Message);

        File.WriteAllText(path, """{ "stationId": "main" }""");
        // A broken runtime file does not stop Load; StationId still comes from the main file.
        temp.File(ConfigService.RuntimeConfigFileName, "{ broken");
        var service = new ConfigService(temp.Path, new FileLogger(temp.Path));
        Assert.Equal("main", service.Load().StationId);

        // This call replaces the broken runtime file, so the next Load sees the new StationId.
        service.UpdateRuntimeOverrides(runtime => runtime.StationId = "runtime");
        Assert.Equal("runtime", service.Load().StationId);
    }

    [Fact]
    public void ThePinMatchesOnlyItsSha256Hash()
    {
        using var temp = new TempDirectory();
        var service = new PinAuthService(new FileLogger(temp.Path));
        // The stored hash is the lowercase hex SHA-256 of the PIN's UTF-8 bytes.
        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("4711"))).ToLowerInvariant();

        Assert.True(service.VerifyPin("4711", hash));
        Assert.False(service.VerifyPin("4712", hash));
        Assert.False(service.VerifyPin("", " "));
        // A hash that is not hex must return false, not throw.
        Assert.False(service.VerifyPin("4711", "not-a-hash"));
    }

    [Fact]
    public void LinkDetectionFindsARunningProcessByNameOrPathOnly()
    {
        using var temp = new TempDirectory();
        var detector = new LinkSessionDetector(new FileLogger(temp.Path));
        // Starts a real sleep process; the checks below need sleep and /bin/sleep to exist on the
        // test machine.
        using var process = Process.Start("sleep", "30");
        try
        {
            var byName = detector.Detect(new[] { "sleep" }, Array.Empty<string>());
            // The name list matches nothing here, so a positive result can come only from the path
            // list.
            var byPath = detector.Detect(new[] { "zalroza-nowhere" }, new[] { "/bin/sleep" });
            var none = detector.Detect(new[] { "zalroza-nowhere" }, new[] { "/zalroza-nowhere/" });

            Assert.Equal((true, LinkConfirmationSource.ProcessName), (byName.IsDetected, byName.Source));
            Assert.Equal((true, LinkConfirmationSource.ProcessPath), (byPath.IsDetected, byPath.Source));
            Assert.Equal((false, LinkConfirmationSource.None), (none.IsDetected, none.Source));
        }
        finally
        {
            // Killed in finally so the 30-second process cannot outlive a failed assertion.
            process.Kill();
        }
    }

    [Fact]
    public void HeadsetClassificationFollowsTheHints()
    {
        var hints = new[] { "VID_2833" };
        var poweredOnHints = new[] { "PID_0186" };
        var headset = new UsbHeadsetDeviceEntry { InstanceId = @"USB\VID_2833&PID_0183\1WMHH", FriendlyName = "Quest" };
        var poweredOn = new UsbHeadsetDeviceEntry { InstanceId = @"USB\VID_2833&PID_0186&MI_00\7&1" };
        var mouse = new UsbHeadsetDeviceEntry { InstanceId = @"USB\VID_046D&PID_C077\5" };

        UsbHeadsetState Classify(UsbHeadsetQuerySnapshot snapshot)
            => UsbHeadsetService.Classify(snapshot, hints, poweredOnHints).State;

        // A non-matching mouse next to the headset still gives Detected.
        Assert.Equal(UsbHeadsetState.Detected, Classify(new() { PresentDevices = new[] { mouse, headset } }));
        // An enrichment entry matching a powered-on hint raises the state from Detected to
        // PoweredOn.
        Assert.Equal(UsbHeadsetState.PoweredOn, Classify(new() { PresentDevices = new[] { headset }, EnrichmentDevices = new[] { poweredOn } }));
        // A CIM error alone does not fail the check while present devices were read: here the
        // result is NotDetected.
        Assert.Equal(UsbHeadsetState.NotDetected, Classify(new() { PresentDevices = new[] { mouse }, CimError = "access denied" }));
        // With no devices and a CIM error, the result is CheckFailed.
        Assert.Equal(UsbHeadsetState.CheckFailed, Classify(new() { CimError = "access denied" }));
    }

    [Fact]
    public async Task NetworkDiagnosticsReachTheConfiguredUpdateServer()
    {
        // Port 0 lets the OS pick a free port, which is read back on the next lines.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        var service = new NetworkDiagnosticsService();

        var open = await service.RunAsync(new LauncherConfig { LauncherUpdateManifestUrl = $"http://127.0.0.1:{port}/version.json" });
        // Stopping the listener makes the same port refuse connections, so the second run must
        // report the update server as failing.
        listener.Stop();
        var closed = await service.RunAsync(new LauncherConfig { LauncherUpdateManifestUrl = $"http://127.0.0.1:{port}/version.json" });

        Assert.True(open.Items.Single(item => item.Name == "Update server").Passed);
        Assert.True(open.Items.Single(item => item.Name == "DNS lookup").Passed);
        Assert.False(closed.Items.Single(item => item.Name == "Update server").Passed);
        Assert.Equal("Network problem found", closed.SummaryTitle);
        // The clipboard text must name the port that failed.
        Assert.Contains($"port {port}", closed.ToClipboardText());
    }
}
