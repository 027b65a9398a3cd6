using ZalroZa.Models;

namespace ZalroZa.Services;

/// <summary>
/// Checks the configured manifest for a newer launcher and hands over to its installer; the
/// caller closes the launcher once the installer has started.
/// </summary>
public sealed class LauncherUpdateService
{
    private readonly LauncherConfig _config;
    private readonly FileLogger _logger;

    public LauncherUpdateService(LauncherConfig config, FileLogger logger)
    {
        _config = config;
        _logger = logger;
    }

    /// <summary>
    /// A manifest that cannot be fetched or read throws, for the caller to log.
    /// </summary>
    public async Task<LauncherUpdateCheckResult> CheckForUpdateAsync()
    {
        // When disabled or no manifest address is set, no network request is made.
        if (!_config.EnableLauncherAutoUpdate || string.IsNullOrWhiteSpace(_config.LauncherUpdateManifestUrl))
        {
            return LauncherUpdateCheckResult.Disabled;
        }

        var manifest = await UpdateDownloader.GetManifestAsync<LauncherUpdateManifest>(_config.LauncherUpdateManifestUrl);
        var installed = GetInstalledVersion();
        // A version that does not parse stays null. An unreadable available version never offers
        // an update. An unreadable installed version lets any readable available version count as
        // newer.
        Version.TryParse(manifest.Version, out var available);
        Version.TryParse(installed.Version, out var installedVersion);
        // Version compares by number per part, so available "1.10" is newer than installed "1.2".
        var updateAvailable = available is not null && (installedVersion is null || available > installedVersion);
        _logger.Info($"Launcher update check: installed '{installed.Version}', available '{manifest.Version}'.");
        return new LauncherUpdateCheckResult(true, true, updateAvailable, installed.Version, manifest, available, installedVersion);
    }

    public async Task<LauncherInstallerLaunchResult> DownloadAndLaunchInstallerAsync(
        LauncherUpdateManifest manifest,
        IProgress<LauncherUpdateProgressInfo> progress)
    {
        var path = await UpdateDownloader.DownloadInstallerAsync(
            manifest.InstallerUrl,
            manifest.Sha256,
            "AlnoTroLauncher",
            manifest.Version,
            (status, detail, indeterminate, percent) => progress.Report(new LauncherUpdateProgressInfo(status, detail, indeterminate, percent)));

        // This is reported only after the download and its hash check have returned.
        progress.Report(new LauncherUpdateProgressInfo("Starting installer...", path, true, 100));
        _logger.Info($"Starting launcher installer '{path}' for version {manifest.Version}.");
        // Disposing releases only this process handle; the installer keeps running after the
        // launcher closes.
        using var process = UpdateDownloader.StartInstaller(path);
        return new LauncherInstallerLaunchResult(
            manifest.Version,
            path,
            process.Id,
            $"The installer for AlnoTro Launcher {manifest.Version} has started. The launcher will now close.");
    }

    private static InstalledLauncherVersionInfo GetInstalledVersion()
        => new(SupportDiagnosticsService.GetLauncherVersion(), "launcher executable", Environment.ProcessPath ?? string.Empty);
}
