using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using ZalroZa.Models;
using ZalroZa.Services;

namespace ZalroZa.Tests;

public sealed class UpdateServicesTests : IDisposable
{
    /// <summary>
    /// Serves fixed bodies by path on 127.0.0.1; any other path answers 404.
    /// </summary>
    private sealed class UpdateServer : IDisposable
    {
        private readonly HttpListener _listener = new();

        public UpdateServer(Dictionary<string, byte[]> files)
        {
            // Binds a TcpListener to port 0 to get a free port, then stops it so HttpListener can
            // use that port in its prefix.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            BaseUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            // Fire-and-forget loop that answers one request at a time until Dispose closes the
            // listener.
            _ = Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    var context = await _listener.GetContextAsync();
                    // Lookup uses AbsolutePath, so keys start with "/" and query strings are
                    // ignored.
                    var found = files.TryGetValue(context.Request.Url!.AbsolutePath, out var body);
                    context.Response.StatusCode = found ? 200 : 404;
                    // A 404 response gets an empty body.
                    await context.Response.OutputStream.WriteAsync(body ?? Array.Empty<byte>());
                    context.Response.Close();
                }
            });
        }

        public string BaseUrl { get; }

        public void Dispose() => _listener.Close();
    }

    /// <summary>
    /// Collects progress reports, for calls that need an IProgress but whose reports the test does
    /// not inspect.
    /// </summary>
    private sealed class Recorder<T> : IProgress<T>
    {
        public List<T> Reports { get; } = new();

        public void Report(T value) => Reports.Add(value);
    }

    /// <summary>
    /// Known installer bytes; the verified download test hashes them to get the expected SHA-256.
    /// </summary>
    private static readonly byte[] Installer = Encoding.UTF8.GetBytes("installer bytes");

    private readonly TempDirectory _temp = new();
    private readonly string _version = $"9.{Random.Shared.Next(1, 99999)}.0";

    /// <summary>
    /// Each call starts another server on its own port; /setup.exe is always served next to the
    /// given manifest.
    /// </summary>
    private UpdateServer Serve(string manifestJson)
        => new(new Dictionary<string, byte[]>
        {
            ["/version.json"] = Encoding.UTF8.GetBytes(manifestJson),
            ["/setup.exe"] = Installer
        });

    /// <summary>
    /// Each access makes a new FileLogger writing into this test's temp folder.
    /// </summary>
    private FileLogger Logger => new(_temp.Path);

    [Fact]
    public async Task LauncherCheckComparesTheManifestWithTheInstalledLauncher()
    {
        // 999.0.0 is above any installed launcher version and 0.0.1 is below it.
        using var newer = Serve("""{ "version": "999.0.0", "force": true }""");
        using var older = Serve("""{ "version": "0.0.1" }""");

        var available = await new LauncherUpdateService(new LauncherConfig { LauncherUpdateManifestUrl = newer.BaseUrl + "version.json" }, Logger).CheckForUpdateAsync();
        var current = await new LauncherUpdateService(new LauncherConfig { LauncherUpdateManifestUrl = older.BaseUrl + "version.json" }, Logger).CheckForUpdateAsync();
        // With auto-update off, the service must return the shared Disabled instance even though a
        // newer manifest is being served.
        var disabled = await new LauncherUpdateService(new LauncherConfig { EnableLauncherAutoUpdate = false, LauncherUpdateManifestUrl = newer.BaseUrl + "version.json" }, Logger).CheckForUpdateAsync();

        Assert.True(available.IsUpdateAvailable);
        Assert.True(available.Manifest!.Force);
        Assert.False(current.IsUpdateAvailable);
        Assert.Same(LauncherUpdateCheckResult.Disabled, disabled);
    }

    [Fact]
    public async Task SimulatorCheckTracksTheInstalledVersionThroughTheSidecar()
    {
        // The $$ raw string keeps single braces literal for the JSON and interpolates the version
        // with double braces.
        using var server = Serve($$"""{ "version": "{{_version}}", "installerUrl": "x" }""");
        var config = new LauncherConfig
        {
            VrSimPath = _temp.File("VR X-Ray Simulator.exe"),
            SimulatorUpdateManifestUrl = server.BaseUrl + "version.json"
        };
        var service = new SimulatorUpdateService(config, Logger);

        var beforeInstall = await service.CheckForUpdateAsync();
        Assert.False(beforeInstall.IsInstalled);
        Assert.True(beforeInstall.IsUpdateAvailable);

        // Recording the manifest's version writes the sidecar; success leaves WarningMessage
        // empty, not null.
        var tracked = service.TrackInstalledVersion(beforeInstall.Manifest);
        Assert.Empty(tracked.WarningMessage);
        var afterInstall = await service.CheckForUpdateAsync();
        Assert.True(afterInstall.IsInstalled);
        Assert.False(afterInstall.IsUpdateAvailable);
        Assert.Equal(_version, afterInstall.InstalledVersionRaw);
        Assert.Contains($"Simulator:        {_version}", new SupportDiagnosticsService().BuildSnapshot(config, "", "").ToClipboardText());

        // Overwriting the sidecar with a lower version makes an update available again, so each
        // check reads the sidecar afresh.
        File.WriteAllText(Path.Combine(_temp.Path, "version.json"), """{ "version": "1.0.0" }""");
        Assert.True((await service.CheckForUpdateAsync()).IsUpdateAvailable);

        // The executable's folder does not exist, so recording must return a warning.
        config.VrSimPath = Path.Combine(_temp.Path, "moved", "VR X-Ray Simulator.exe");
        Assert.NotEmpty(service.TrackInstalledVersion(beforeInstall.Manifest).WarningMessage);

        // A sidecar that cannot be written is a warning, not a failed install.
        Directory.CreateDirectory(Path.Combine(_temp.Path, "locked", "version.json"));
        // A directory named version.json blocks the sidecar write while the executable itself
        // exists.
        config.VrSimPath = _temp.File(Path.Combine("locked", "VR X-Ray Simulator.exe"));
        Assert.Contains("could not be recorded", service.TrackInstalledVersion(beforeInstall.Manifest).WarningMessage);
    }

    [Fact]
    public async Task SimulatorCheckIsDisabledOrLacksAManifestWhenItCannotLoadOne()
    {
        using var server = Serve("{ broken");
        // A whitespace manifest URL counts as not configured, so IsEnabled is false.
        var disabled = new SimulatorUpdateService(new LauncherConfig { SimulatorUpdateManifestUrl = " " }, Logger);
        // Broken JSON here and a 404 below both yield a configured result with a null Manifest
        // rather than an exception.
        var unreadable = new SimulatorUpdateService(new LauncherConfig { SimulatorUpdateManifestUrl = server.BaseUrl + "version.json" }, Logger);
        var missing = new SimulatorUpdateService(new LauncherConfig { SimulatorUpdateManifestUrl = server.BaseUrl + "none.json" }, Logger);

        Assert.False(disabled.IsEnabled);
        Assert.Same(SimulatorUpdateCheckResult.Disabled, await disabled.CheckForUpdateAsync());
        var result = await unreadable.CheckForUpdateAsync();
        Assert.True(result.IsConfigured);
        Assert.Null(result.Manifest);
        Assert.Null((await missing.CheckForUpdateAsync()).Manifest);
    }

    [Fact]
    public async Task ADownloadWhoseHashDoesNotMatchFailsAndLeavesNoFile()
    {
        using var server = Serve("{}");
        // The Sha256 is well formed but does not match the served installer bytes, so the download
        // must fail verification.
        var manifest = new SimulatorUpdateManifest { Version = _version, InstallerUrl = server.BaseUrl + "setup.exe", Sha256 = new string('0', 64) };

        await Assert.ThrowsAsync<InvalidDataException>(() =>
            new SimulatorUpdateService(new LauncherConfig(), Logger).DownloadAndLaunchInstallerAsync(manifest, new Recorder<SimulatorUpdateProgressInfo>()));

        // No file named with this test's version may remain in the system temp path after the
        // mismatch.
        Assert.Empty(Directory.GetFiles(Path.GetTempPath(), $"*{_version}*"));
    }

    [Fact]
    public async Task AVerifiedDownloadLandsWithItsBytesAndReportsItsProgress()
    {
        using var server = Serve("{}");
        var reports = new List<(string Status, bool IsIndeterminate, double ProgressPercent)>();

        // The expected hash is passed as lowercase hex, and the callback receives status, an
        // unused value, an indeterminate flag and a percent.
        var path = await UpdateDownloader.DownloadInstallerAsync(
            server.BaseUrl + "setup.exe",
            Convert.ToHexString(SHA256.HashData(Installer)).ToLowerInvariant(),
            "AlnoTroLauncher",
            _version,
            (status, _, indeterminate, percent) => reports.Add((status, indeterminate, percent)));

        Assert.Equal(Installer, File.ReadAllBytes(path));
        Assert.Contains(reports, report => report.Status == "Verifying installer...");
        // At least one determinate report must reach exactly 100 percent.
        Assert.Contains(reports, report => !report.IsIndeterminate && report.ProgressPercent == 100);
        // The installer was written outside this test's temp folder, so the test deletes it
        // itself.
        File.Delete(path);
    }

    /// <summary>
    /// Removes this test's temp folder and everything in it.
    /// </summary>
    public void Dispose() => _temp.Dispose();
}
