using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using ZalroZa.Models;

namespace ZalroZa.Services;

public sealed record SimulatorUpdateCheckResult(
    bool IsConfigured,
    bool IsInstalled,
    bool IsUpdateAvailable,
    string InstalledVersionRaw,
    ZalroZa.Models.SimulatorUpdateManifest Manifest,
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
