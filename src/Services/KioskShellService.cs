/*
 * Reads and switches the current user's Winlogon Shell registry value through an injected registry
 * store, between a launcher executable and explorer.exe. GetStatus normalizes the launcher path
 * and classifies the stored value as missing, Explorer, launcher or custom. SetLauncherShell
 * validates the normalized path before writing, while RestoreExplorerShell writes explorer.exe
 * without checks. Both go through WriteShellValue, which reads the old value, writes the new one,
 * logs the change with its source and returns both. IsLauncherPathValid runs the same validation
 * but returns a flag instead of throwing.
 */
using ZalroZa.Models;

namespace ZalroZa.Services;

public sealed class KioskShellService
{
    public const string WinlogonSubKey = @"Software\Microsoft\Windows NT\CurrentVersion\Winlogon";
    public const string ShellValueName = "Shell";
    public const string ExplorerShellValue = "explorer.exe";

    private readonly IRegistryValueStore _registry;
    private readonly FileLogger? _logger;

    public KioskShellService(IRegistryValueStore registry, FileLogger? logger = null)
    {
        _registry = registry;
        _logger = logger;
    }

    public KioskShellStatus GetStatus(string launcherPath)
    {
        var normalizedLauncherPath = NormalizeExecutablePath(launcherPath);
        var shellValue = _registry.ReadCurrentUserString(WinlogonSubKey, ShellValueName);
        var mode = ResolveMode(shellValue, normalizedLauncherPath);
        return new KioskShellStatus(
            mode,
            shellValue,
            normalizedLauncherPath,
            $@"HKCU\{WinlogonSubKey}");
    }

    public KioskShellOperationResult SetLauncherShell(string launcherPath, string actionSource = "unspecified")
    {
        var normalizedLauncherPath = NormalizeExecutablePath(launcherPath);
        // Validation throws before any registry access, so a bad path leaves the Shell value
        // unchanged.
        ValidateLauncherPath(normalizedLauncherPath);
        return WriteShellValue(
            normalizedLauncherPath,
            "Launcher shell enabled for current user.",
            actionSource);
    }

    public KioskShellOperationResult RestoreExplorerShell(string actionSource = "unspecified")
    {
        return WriteShellValue(
            ExplorerShellValue,
            "Explorer shell restored for current user.",
            actionSource);
    }

    public static bool IsLauncherPathValid(string launcherPath)
    {
        try
        {
            ValidateLauncherPath(NormalizeExecutablePath(launcherPath));
            return true;
        }
        catch
        {
            return false;
        }
    }

    private KioskShellOperationResult WriteShellValue(string value, string message, string actionSource)
    {
        // A missing value is recorded as an empty string, so the result and the log line never
        // carry null.
        var previousValue = _registry.ReadCurrentUserString(WinlogonSubKey, ShellValueName) ?? string.Empty;
        _registry.WriteCurrentUserString(WinlogonSubKey, ShellValueName, value);
        _logger?.Info($"Shell registry value changed by '{actionSource}' from '{previousValue}' to '{value}'.");
        return new KioskShellOperationResult(previousValue, value, message);
    }

    private static KioskShellMode ResolveMode(string? shellValue, string launcherPath)
    {
        // Null, empty and whitespace-only values count as Missing before any normalization.
        if (string.IsNullOrWhiteSpace(shellValue))
        {
            return KioskShellMode.Missing;
        }

        var normalizedShellValue = NormalizeShellValue(shellValue);
        if (string.Equals(normalizedShellValue, ExplorerShellValue, StringComparison.OrdinalIgnoreCase))
        {
            return KioskShellMode.Explorer;
        }

        // Both sides are normalized before this case-insensitive comparison. For example, the
        // stored value "C:\Apps\..\Kiosk\Launcher.exe" in quotes and a launcher path of
        // c:\kiosk\launcher.exe both become a C:\Kiosk\Launcher.exe path and match. A fully
        // qualified C:\Windows\explorer.exe, however, fails the bare explorer.exe check above and
        // falls through to Custom.
        if (string.Equals(normalizedShellValue, launcherPath, StringComparison.OrdinalIgnoreCase))
        {
            return KioskShellMode.Launcher;
        }

        return KioskShellMode.Custom;
    }

    private static string NormalizeShellValue(string value)
    {
        // Whitespace is trimmed before quotes, so surrounding spaces outside the quotes are
        // removed as well.
        var trimmed = value.Trim().Trim('"');
        // Bare names such as explorer.exe are returned unchanged rather than resolved against the
        // working directory.
        if (Path.IsPathFullyQualified(trimmed))
        {
            return Path.GetFullPath(trimmed);
        }

        return trimmed;
    }

    private static string NormalizeExecutablePath(string launcherPath)
    {
        if (string.IsNullOrWhiteSpace(launcherPath))
        {
            return string.Empty;
        }

        var trimmed = launcherPath.Trim().Trim('"');
        return Path.IsPathFullyQualified(trimmed)
            ? Path.GetFullPath(trimmed)
            : trimmed;
    }

    private static void ValidateLauncherPath(string launcherPath)
    {
        if (string.IsNullOrWhiteSpace(launcherPath))
        {
            throw new InvalidOperationException("Launcher executable path is empty.");
        }

        // The extension check ignores case, so LAUNCHER.EXE passes. It runs before the existence
        // check, so a missing non-.exe path reports the extension error.
        if (!string.Equals(Path.GetExtension(launcherPath), ".exe", StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("Launcher executable path must point to an .exe file.");
        }

        if (!File.Exists(launcherPath))
        {
            throw new FileNotFoundException("Launcher executable was not found.", launcherPath);
        }
    }
}
