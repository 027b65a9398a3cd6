/*
 * Immutable data records passed between the launcher's update check, installer download and
 * launch, progress reporting and link-confirmation tracking. They hold values only. The one shared
 * member is a ready-made update-check result in which every flag is false and every value is null.
 */
namespace ZalroZa.Services;

/// <summary>
/// The launcher's published release. A forced update offers no reminder; a blank Sha256 means the
/// download is not verified.
/// </summary>
public sealed record LauncherUpdateManifest
{
    public string Version { get; init; } = string.Empty;
    public string? Notes { get; init; }
    public bool Force { get; init; }
    public string InstallerUrl { get; init; } = string.Empty;
    public string Sha256 { get; init; } = string.Empty;
}

public sealed record LauncherUpdateCheckResult(
    bool IsConfigured,
    bool IsInstalled,
    bool IsUpdateAvailable,
    string? InstalledVersionRaw,
    LauncherUpdateManifest? Manifest,
    Version? AvailableVersion,
    Version? InstalledVersion)
{
    /// <summary>
    /// A single shared instance that reports IsConfigured as false. Its positional properties are
    /// init-only, so callers cannot alter it.
    /// </summary>
    public static LauncherUpdateCheckResult Disabled { get; } = new(false, false, false, null, null, null, null);
}

public sealed record LauncherInstallerLaunchResult(
    string ManifestVersion,
    string InstallerPath,
    int ProcessId,
    string SuccessMessage);

public sealed record LauncherUpdateProgressInfo(
    string StatusText,
    string DetailText,
    bool IsIndeterminate,
    double ProgressPercent);

public sealed record InstalledLauncherVersionInfo(
    string Version,
    string Source,
    string Path);

public sealed record LinkConfirmationRuntimeState
{
    public bool SessionLinkConfirmed { get; init; }

    public LinkConfirmationSource ConfirmationSource { get; init; }

    /// <summary>
    /// Null means no fallback prompt start time is recorded.
    /// </summary>
    public DateTimeOffset? FallbackPromptStartedAtUtc { get; init; }

    public bool ManualPromptShownForCurrentSession { get; init; }
}
