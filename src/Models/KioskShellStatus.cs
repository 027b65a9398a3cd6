namespace ZalroZa.Models;

/// <summary>
/// Read-only description of whether Windows will start Explorer or the launcher as shell.
/// This deliberately carries no mutation authority; write services must validate paths separately.
/// </summary>
public sealed record KioskShellStatus(
    KioskShellMode Mode,
    string? RawValue,
    string? LauncherPath,
    string? RegistryPath)
{
    /// <summary>
    /// Both flags compare Mode alone, so any other mode makes them both false; RawValue and
    /// LauncherPath are not consulted.
    /// </summary>
    public bool IsLauncherShell => Mode == KioskShellMode.Launcher;

    public bool IsExplorerShell => Mode == KioskShellMode.Explorer;
}
