/*
 * Turns a snapshot of precomputed kiosk setup facts into a fixed, ordered list of ten check
 * results, and wraps that list in a KioskSetupReadiness. The code reads only fields already
 * present on the input. Each builder maps its input to one of three severities through the Ok,
 * Warning and Blocked helpers. A missing launcher path, an unreadable shell setting, an unknown
 * shell status and a missing admin PIN block. Every other problem only warns. Only the simulator
 * and Meta Link path warnings carry follow-up actions.
 */
using System.IO;
using ZalroZa.Models;

namespace ZalroZa.Services;

public sealed class KioskSetupReadinessService
{
    /// <summary>
    /// The list order sets the order of the results. Both action lists are built here before their
    /// path checks run, so they exist even when the path is found. BuildPathCheck then drops them,
    /// because Ok results never carry actions.
    /// </summary>
    public KioskSetupReadiness Evaluate(KioskSetupReadinessInput input)
    {
        var checks = new List<KioskSetupCheckResult>
        {
            BuildLauncherPathCheck(input),
            BuildShellRegistryCheck(input),
            BuildShellStatusCheck(input),
            BuildAdminPinCheck(input),
            BuildPathCheck(
                KioskSetupCheckKind.SimulatorPath,
                "VR X-Ray Simulator",
                input.SimulatorPathExists,
                "Simulator executable was found.",
                "Simulator executable was not found. You can continue, but training will not start until the path is fixed.",
                BuildSimulatorActions(input)),
            BuildPathCheck(
                KioskSetupCheckKind.MetaLinkPath,
                "Meta Link",
                input.MetaLinkPathExists,
                "Meta Link executable was found.",
                "Meta Link executable was not found. You can continue, but headset setup will not work until the path is fixed.",
                BuildMetaLinkActions(input)),
            BuildStationReadinessCheck(input.StationState),
            BuildNetworkCheck(input.NetworkAvailable),
            BuildUpdateCheck(
                KioskSetupCheckKind.LauncherUpdate,
                "Launcher update",
                input.LauncherUpdateRequired,
                "No required launcher update is pending.",
                "A launcher update is pending. You can continue, but installing the update first is recommended."),
            BuildUpdateCheck(
                KioskSetupCheckKind.SimulatorUpdate,
                "Simulator update",
                input.SimulatorUpdateRequired,
                "No required simulator update is pending.",
                "A simulator update is pending. You can continue, but training may need an update later.")
        };

        return new KioskSetupReadiness(checks);
    }

    private static KioskSetupCheckResult BuildLauncherPathCheck(KioskSetupReadinessInput input)
    {
        if (input.LauncherExecutablePathValid)
        {
            return Ok(
                KioskSetupCheckKind.LauncherPath,
                "Launcher executable",
                $"Launcher path is ready: {Path.GetFileName(input.LauncherExecutablePath)}");
        }

        return Blocked(
            KioskSetupCheckKind.LauncherPath,
            "Launcher executable",
            "The launcher executable path is missing or invalid, so kiosk shell mode cannot be enabled safely.");
    }

    private static KioskSetupCheckResult BuildShellRegistryCheck(KioskSetupReadinessInput input)
    {
        if (!input.ShellRegistryAvailable)
        {
            return Blocked(
                KioskSetupCheckKind.ShellRegistry,
                "Windows shell setting",
                "The current user's shell setting could not be read or written.");
        }

        return Ok(
            KioskSetupCheckKind.ShellRegistry,
            "Windows shell setting",
            "The current user's shell setting can be read.");
    }

    private static KioskSetupCheckResult BuildShellStatusCheck(KioskSetupReadinessInput input)
    {
        // A null status is treated as unknown and blocks, rather than being read as the Missing
        // mode, which passes.
        if (input.ShellStatus == null)
        {
            return Blocked(
                KioskSetupCheckKind.ShellStatus,
                "Current shell",
                "The current shell status could not be determined.");
        }

        // The three known modes all pass. Any other mode falls to the discard arm and warns rather
        // than blocks, and its message quotes the stored RawValue so the odd value is visible.
        return input.ShellStatus.Mode switch
        {
            KioskShellMode.Launcher => Ok(
                KioskSetupCheckKind.ShellStatus,
                "Current shell",
                "This Windows account already starts in the AlnoTro launcher."),
            KioskShellMode.Explorer => Ok(
                KioskSetupCheckKind.ShellStatus,
                "Current shell",
                "This Windows account currently starts in Explorer."),
            KioskShellMode.Missing => Ok(
                KioskSetupCheckKind.ShellStatus,
                "Current shell",
                "No current-user shell value is set. Windows will fall back to Explorer."),
            _ => Warning(
                KioskSetupCheckKind.ShellStatus,
                "Current shell",
                $"This Windows account uses a custom shell value: {input.ShellStatus.RawValue}")
        };
    }

    private static KioskSetupCheckResult BuildAdminPinCheck(KioskSetupReadinessInput input)
    {
        if (!input.AdminPinConfigured)
        {
            return Blocked(
                KioskSetupCheckKind.AdminPin,
                "Admin PIN",
                "No admin PIN hash is configured, so kiosk shell mode cannot be enabled from the app.");
        }

        return Ok(
            KioskSetupCheckKind.AdminPin,
            "Admin PIN",
            "An admin PIN is configured for protected setup actions.");
    }

    /// <summary>
    /// The warning actions are attached only when exists is false. An Ok result ignores them and
    /// gets an empty action list.
    /// </summary>
    private static KioskSetupCheckResult BuildPathCheck(
        KioskSetupCheckKind kind,
        string title,
        bool exists,
        string okDetail,
        string warningDetail,
        IReadOnlyList<KioskSetupCheckAction>? warningActions = null)
    {
        return exists
            ? Ok(kind, title, okDetail)
            : Warning(kind, title, warningDetail, warningActions);
    }

    /// <summary>
    /// Install is added first, and only when an installer is available. Browse is always appended,
    /// so the list has one or two entries and is never empty.
    /// </summary>
    private static IReadOnlyList<KioskSetupCheckAction> BuildSimulatorActions(KioskSetupReadinessInput input)
    {
        var actions = new List<KioskSetupCheckAction>();
        if (input.SimulatorInstallAvailable)
        {
            actions.Add(new KioskSetupCheckAction(
                KioskSetupActionKind.InstallSimulator,
                "Install"));
        }

        actions.Add(new KioskSetupCheckAction(
            KioskSetupActionKind.BrowseSimulatorPath,
            "Browse"));
        return actions;
    }

    /// <summary>
    /// Same shape as BuildSimulatorActions: the Meta download action is optional and first, and
    /// Browse is always last.
    /// </summary>
    private static IReadOnlyList<KioskSetupCheckAction> BuildMetaLinkActions(KioskSetupReadinessInput input)
    {
        var actions = new List<KioskSetupCheckAction>();
        if (input.MetaLinkSetupAvailable)
        {
            actions.Add(new KioskSetupCheckAction(
                KioskSetupActionKind.OpenMetaLinkSetup,
                "Download from Meta"));
        }

        actions.Add(new KioskSetupCheckAction(
            KioskSetupActionKind.BrowseMetaLinkPath,
            "Browse"));
        return actions;
    }

    /// <summary>
    /// Only ReadyToStart passes, and every other StationState warns. The state is interpolated
    /// through the enum's ToString, so the message shows the member name, for example ReadyToStart.
    /// </summary>
    private static KioskSetupCheckResult BuildStationReadinessCheck(StationState state)
    {
        return state == StationState.ReadyToStart
            ? Ok(KioskSetupCheckKind.StationReadiness, "Station readiness", "The station is ready to start training.")
            : Warning(
                KioskSetupCheckKind.StationReadiness,
                "Station readiness",
                $"The station is currently {state}. You can continue, but setup should be fixed before students use the kiosk.");
    }

    /// <summary>
    /// No network is only a warning, so the check never blocks kiosk setup.
    /// </summary>
    private static KioskSetupCheckResult BuildNetworkCheck(bool networkAvailable)
    {
        return networkAvailable
            ? Ok(KioskSetupCheckKind.Network, "Network", "Windows reports network connectivity.")
            : Warning(
                KioskSetupCheckKind.Network,
                "Network",
                "Windows reports no network connectivity. Updates and support may not work until network is restored.");
    }

    /// <summary>
    /// The sense is the reverse of BuildPathCheck: true here means a pending update and yields a
    /// warning, while false yields Ok.
    /// </summary>
    private static KioskSetupCheckResult BuildUpdateCheck(
        KioskSetupCheckKind kind,
        string title,
        bool updateRequired,
        string okDetail,
        string warningDetail)
    {
        return updateRequired
            ? Warning(kind, title, warningDetail)
            : Ok(kind, title, okDetail);
    }

    /// <summary>
    /// Ok results always carry an empty action array, never null, so consumers can enumerate
    /// actions without a null check.
    /// </summary>
    private static KioskSetupCheckResult Ok(KioskSetupCheckKind kind, string title, string detail)
    {
        return new KioskSetupCheckResult(
            kind,
            KioskSetupCheckSeverity.Ok,
            title,
            detail,
            Array.Empty<KioskSetupCheckAction>());
    }

    /// <summary>
    /// A null actions argument becomes an empty array, so every result's action list is non-null.
    /// Only callers that pass a list get buttons on a warning.
    /// </summary>
    private static KioskSetupCheckResult Warning(
        KioskSetupCheckKind kind,
        string title,
        string detail,
        IReadOnlyList<KioskSetupCheckAction>? actions = null)
    {
        return new KioskSetupCheckResult(
            kind,
            KioskSetupCheckSeverity.Warning,
            title,
            detail,
            actions ?? Array.Empty<KioskSetupCheckAction>());
    }

    /// <summary>
    /// Blocked results carry no actions, so a blocking check offers no in-place remedy from this
    /// service.
    /// </summary>
    private static KioskSetupCheckResult Blocked(KioskSetupCheckKind kind, string title, string detail)
    {
        return new KioskSetupCheckResult(
            kind,
            KioskSetupCheckSeverity.Blocked,
            title,
            detail,
            Array.Empty<KioskSetupCheckAction>());
    }
}
