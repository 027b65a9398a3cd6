using System;
using System.IO;
using System.Text.Json;
using ZalroZa.Models;

namespace ZalroZa.Services;

public sealed record SimulatorUpdateCheckResult(
    bool IsConfigured,
    bool IsInstalled,
    bool IsUpdateAvailable,
    string InstalledVersionRaw,
    SimulatorUpdateManifest Manifest,
    Version AvailableVersion,
    Version InstalledVersion)
{
    /// <summary>
    /// All flags are false and every reference member is null despite non-nullable types, so check
    /// IsConfigured before reading Manifest or the versions.
    /// </summary>
    public static SimulatorUpdateCheckResult Disabled { get; } = new(false, false, false, null!, null!, null!, null!);
}

public sealed record SimulatorInstallerLaunchResult(
    string ManifestVersion,
    string InstallerPath,
    int ProcessId,
    int ExitCode,
    string SuccessMessage,
    string WarningMessage);

public sealed record InstalledVersionTrackingResult(
    string SuccessMessage,
    string WarningMessage);

public sealed record SimulatorUpdateProgressInfo(
    string StatusText,
    string DetailText,
    bool IsIndeterminate,
    double ProgressPercent);

public sealed record InstalledVersionFile
{
    /// <summary>
    /// Stays empty when the JSON has no version property.
    /// </summary>
    public string Version { get; init; } = string.Empty;
}

public sealed record InstalledSimulatorVersionInfo(
    string? Version,
    string Source,
    string? Path)
{
    /// <summary>
    /// Only the source is kept; Version and Path are null.
    /// </summary>
    public static InstalledSimulatorVersionInfo Missing(string source)
    {
        return new InstalledSimulatorVersionInfo(null, source, null);
    }
}

/// <summary>
/// Installs and updates the simulator from the configured manifest. The installed version comes
/// from the version.json this service writes beside the simulator after an install, the same
/// sidecar the support dialog reads.
/// </summary>
public sealed class SimulatorUpdateService
{
    private const string SidecarFileName = "version.json";

    private static readonly JsonSerializerOptions SidecarJsonOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = true
    };

    private readonly LauncherConfig _config;
    private readonly FileLogger _logger;

    public SimulatorUpdateService(LauncherConfig config, FileLogger logger)
    {
        _config = config;
        _logger = logger;
    }

    public bool IsEnabled => _config.EnableSimulatorAutoUpdate && !string.IsNullOrWhiteSpace(_config.SimulatorUpdateManifestUrl);

    /// <summary>
    /// A missing simulator counts as an available update, since installing it is what the
    /// manifest offers. A manifest that cannot be loaded gives a configured result with a null
    /// Manifest, which the caller reports.
    /// </summary>
    public async Task<SimulatorUpdateCheckResult> CheckForUpdateAsync()
    {
        if (!IsEnabled)
        {
            return SimulatorUpdateCheckResult.Disabled;
        }

        var installed = GetInstalledVersion();
        Version.TryParse(installed.Version, out var installedVersion);
        SimulatorUpdateManifest manifest;
        try
        {
            manifest = await UpdateDownloader.GetManifestAsync<SimulatorUpdateManifest>(_config.SimulatorUpdateManifestUrl);
        }
        catch (Exception ex)
        {
            _logger.Warning($"Simulator update manifest could not be loaded: {ex.Message}");
            return new SimulatorUpdateCheckResult(true, installed.Version is not null, false, installed.Version!, null!, null!, installedVersion!);
        }

        Version.TryParse(manifest.Version, out var available);
        var isInstalled = installed.Version is not null;
        var updateAvailable = available is not null && (!isInstalled || installedVersion is null || available > installedVersion);
        _logger.Info($"Simulator update check: installed '{installed.Version}' ({installed.Source}), available '{manifest.Version}'.");
        return new SimulatorUpdateCheckResult(true, isInstalled, updateAvailable, installed.Version!, manifest, available!, installedVersion!);
    }

    /// <summary>
    /// Waits for the installer to finish and reports its exit code: zero gives the success text,
    /// anything else the warning text.
    /// </summary>
    public async Task<SimulatorInstallerLaunchResult> DownloadAndLaunchInstallerAsync(
        SimulatorUpdateManifest manifest,
        IProgress<SimulatorUpdateProgressInfo> progress)
    {
        var path = await UpdateDownloader.DownloadInstallerAsync(
            manifest.InstallerUrl,
            manifest.Sha256,
            "VRXRaySimulator",
            manifest.Version,
            (status, detail, indeterminate, percent) => progress.Report(new SimulatorUpdateProgressInfo(status, detail, indeterminate, percent)));

        progress.Report(new SimulatorUpdateProgressInfo("Installing...", "Follow the installer's steps.", true, 100));
        _logger.Info($"Starting simulator installer '{path}' for version {manifest.Version}.");
        using var process = UpdateDownloader.StartInstaller(path);
        await process.WaitForExitAsync();
        _logger.Info($"Simulator installer exited with code {process.ExitCode}.");

        return process.ExitCode == 0
            ? new SimulatorInstallerLaunchResult(manifest.Version, path, process.Id, 0, $"VR X-Ray Simulator {manifest.Version} was installed.", string.Empty)
            : new SimulatorInstallerLaunchResult(manifest.Version, path, process.Id, process.ExitCode, string.Empty, $"The simulator installer ended with code {process.ExitCode}. The simulator may not be updated.");
    }

    /// <summary>
    /// Records the installed version in the sidecar. Nothing is written when the simulator is not
    /// at the configured path, since the sidecar would then describe no install. A write that the
    /// folder refuses (a kiosk account under Program Files) comes back as the warning, so a
    /// finished install is not reported as failed.
    /// </summary>
    public InstalledVersionTrackingResult TrackInstalledVersion(SimulatorUpdateManifest manifest)
    {
        if (string.IsNullOrWhiteSpace(_config.VrSimPath) || !File.Exists(_config.VrSimPath))
        {
            return new InstalledVersionTrackingResult(
                string.Empty,
                $"The simulator was not found at '{_config.VrSimPath}', so version {manifest.Version} was not recorded.");
        }

        var sidecarPath = Path.Combine(Path.GetDirectoryName(_config.VrSimPath)!, SidecarFileName);
        try
        {
            File.WriteAllText(sidecarPath, JsonSerializer.Serialize(new InstalledVersionFile { Version = manifest.Version }, SidecarJsonOptions));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return new InstalledVersionTrackingResult(
                string.Empty,
                $"Simulator version {manifest.Version} could not be recorded in '{sidecarPath}': {ex.Message}");
        }

        _logger.Info($"Recorded simulator version {manifest.Version} in '{sidecarPath}'.");
        return new InstalledVersionTrackingResult($"Simulator version {manifest.Version} is recorded.", string.Empty);
    }

    /// <summary>
    /// The sidecar wins over the executable's own file version, read the way the support dialog
    /// reads it; with neither the simulator is not installed.
    /// </summary>
    private InstalledSimulatorVersionInfo GetInstalledVersion()
    {
        var path = _config.VrSimPath;
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
        {
            return InstalledSimulatorVersionInfo.Missing("simulator executable not found");
        }

        var sidecarVersion = SupportDiagnosticsService.TryReadVersionFile(path);
        if (sidecarVersion is not null)
        {
            return new InstalledSimulatorVersionInfo(sidecarVersion, SidecarFileName, path);
        }

        var fileVersion = SupportDiagnosticsService.ReadExeFileVersion(path);
        return fileVersion is null
            ? InstalledSimulatorVersionInfo.Missing("simulator executable has no version")
            : new InstalledSimulatorVersionInfo(fileVersion, "executable file version", path);
    }
}
