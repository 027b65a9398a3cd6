using System.Collections.Generic;
using System.Linq;

namespace ZalroZa.Models;

/// <summary>
/// Platform-neutral readiness inputs collected by the Windows service/UI adapters.
/// Paths may be null to represent "not configured yet" instead of forcing path resolution into Core.
/// </summary>
public sealed record KioskSetupReadinessInput(
    string? LauncherExecutablePath,
    bool LauncherExecutablePathValid,
    KioskShellStatus ShellStatus,
    bool ShellRegistryAvailable,
    bool AdminPinConfigured,
    bool SimulatorPathExists,
    bool SimulatorInstallAvailable,
    bool MetaLinkPathExists,
    bool MetaLinkSetupAvailable,
    StationState StationState,
    bool NetworkAvailable,
    bool LauncherUpdateRequired,
    bool SimulatorUpdateRequired);

/// <summary>
/// Aggregate readiness result for the first-run kiosk setup wizard and tray/admin menu checks.
/// </summary>
public sealed record KioskSetupReadiness(IReadOnlyList<KioskSetupCheckResult> Checks)
{
    /// <summary>
    /// Any single Blocked check is enough; an empty Checks list has no blockers and no warnings, so
    /// kiosk mode may be attempted without an override.
    /// </summary>
    public bool HasHardBlockers => Checks.Any(check => check.Severity == KioskSetupCheckSeverity.Blocked);

    public bool HasWarnings => Checks.Any(check => check.Severity == KioskSetupCheckSeverity.Warning);

    /// <summary>
    /// Warnings never prevent an attempt, only hard blockers do, so a list of nothing but warnings
    /// still allows enabling.
    /// </summary>
    public bool CanAttemptEnableKiosk => !HasHardBlockers;

    /// <summary>
    /// True only when enabling is allowed and at least one warning exists, so the caller must get
    /// explicit confirmation before proceeding.
    /// </summary>
    public bool RequiresWarningOverride => CanAttemptEnableKiosk && HasWarnings;
}
