/*
 * Collects support-screen diagnostics into one snapshot: the support code, support URL, station
 * id, machine name, launcher version and the status of two configured executables. Blank inputs
 * become readable placeholder text. An executable's version comes first from a version.json or
 * version.txt beside it, then from its embedded version resource, else "Unknown version".
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using ZalroZa.Models;

namespace ZalroZa.Services;

public sealed class SupportDiagnosticsService
{
    public SupportDiagnosticsSnapshot BuildSnapshot(LauncherConfig config, string supportCode, string stationId)
    {
        return new SupportDiagnosticsSnapshot(
            string.IsNullOrWhiteSpace(supportCode) ? "No support code is active right now." : supportCode,
            string.IsNullOrWhiteSpace(config.SupportUrl) ? "No support page is configured." : config.SupportUrl,
            string.IsNullOrWhiteSpace(stationId) ? "Unknown station" : stationId,
            Environment.MachineName,
            GetLauncherVersion(),
            BuildExecutableStatus(config.VrSimPath, "VR X-Ray Simulator"),
            BuildExecutableStatus(config.MetaLinkPath, "Meta Link"));
    }

    /// <summary>
    /// Blank path gives "Not configured" and a missing file gives "Not found", both flagged false;
    /// only an existing file is versioned and flagged true.
    /// </summary>
    private static ExecutableStatus BuildExecutableStatus(string path, string displayName)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return new ExecutableStatus(displayName, "Not configured", path, false);
        }

        if (!File.Exists(path))
        {
            return new ExecutableStatus(displayName, "Not found", path, false);
        }

        var version = TryReadVersionFile(path)
                      ?? ReadExeFileVersion(path)
                      ?? "Unknown version";
        return new ExecutableStatus(displayName, version, path, true);
    }

    /// <summary>
    /// Returns null when no sidecar yields a value, so the caller falls through to the exe
    /// resource. A failed read or match in version.json only moves on to version.txt.
    /// </summary>
    internal static string? TryReadVersionFile(string executablePath)
    {
        var dir = Path.GetDirectoryName(executablePath);
        if (dir is null)
        {
            return null;
        }

        var jsonPath = Path.Combine(dir, "version.json");
        if (File.Exists(jsonPath))
        {
            try
            {
                var json = File.ReadAllText(jsonPath);
                // Matches the quoted "version" value by pattern rather than parsing JSON:
                // {"version": "2.4.1"} gives 2.4.1, while a numeric "version": 2 doesn't match.
                var match = Regex.Match(json, "\"version\"\\s*:\\s*\"([^\"]+)\"");
                if (match.Success)
                {
                    return match.Groups[1].Value;
                }
            }
            catch
            {
                // Ignore malformed sidecar; fall back.
            }
        }

        var txtPath = Path.Combine(dir, "version.txt");
        if (File.Exists(txtPath))
        {
            try
            {
                // Trimming drops a trailing newline, and whitespace-only content counts as empty
                // and is skipped.
                var value = File.ReadAllText(txtPath).Trim();
                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }
            }
            catch
            {
                // Ignore unreadable sidecar; fall back.
            }
        }

        return null;
    }

    /// <summary>
    /// Any exception becomes null so the caller's fallback chain continues.
    /// </summary>
    internal static string? ReadExeFileVersion(string path)
    {
        try
        {
            var info = FileVersionInfo.GetVersionInfo(path);
            return FirstNonEmpty(info.FileVersion, info.ProductVersion);
        }
        catch
        {
            return null;
        }
    }

    internal static string GetLauncherVersion()
    {
        var path = Environment.ProcessPath;
        if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
        {
            var info = FileVersionInfo.GetVersionInfo(path);
            var exeVersion = FirstNonEmpty(info.FileVersion, info.ProductVersion);
            if (!string.IsNullOrWhiteSpace(exeVersion))
            {
                return exeVersion;
            }
        }

        return Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "Unknown version";
    }

    /// <summary>
    /// Null when every value is null or whitespace, which lets callers chain with ??.
    /// </summary>
    private static string? FirstNonEmpty(params string?[] values)
    {
        return values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));
    }
}
