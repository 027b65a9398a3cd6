namespace ZalroZa.Models;

public enum KioskSetupActionKind
{
    InstallSimulator,
    BrowseSimulatorPath,
    OpenMetaLinkSetup,
    BrowseMetaLinkPath
}

public enum KioskSetupCheckKind
{
    LauncherPath,
    ShellRegistry,
    ShellStatus,
    AdminPin,
    SimulatorPath,
    MetaLinkPath,
    StationReadiness,
    Network,
    LauncherUpdate,
    SimulatorUpdate
}

/// <summary>
/// Ordered from least to most severe; Blocked is the worst state.
/// </summary>
public enum KioskSetupCheckSeverity
{
    Ok,
    Warning,
    Blocked
}

/// <summary>
/// Missing comes first, so an uninitialised value reads as no shell rather than Explorer or
/// Launcher.
/// </summary>
public enum KioskShellMode
{
    Missing,
    Explorer,
    Launcher,
    Custom
}

/// <summary>
/// One row of the setup wizard; Actions is never null, and is empty when nothing can be fixed
/// from the row.
/// </summary>
public sealed record KioskSetupCheckResult(
    KioskSetupCheckKind Kind,
    KioskSetupCheckSeverity Severity,
    string Title,
    string Detail,
    IReadOnlyList<KioskSetupCheckAction> Actions);

public sealed record KioskSetupCheckAction(KioskSetupActionKind Kind, string Label);
