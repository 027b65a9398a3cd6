/*
 * Tests KioskSetupReadinessService against a baseline input in which every check passes. Record
 * with-expressions change single fields to push chosen checks to Warning or Blocked and show how
 * the two flags CanAttemptEnableKiosk and RequiresWarningOverride respond. The last two tests
 * check that KioskSetupStateService keeps its marks when a fresh instance reloads the same folder,
 * and that an unparsable state file loads as KioskSetupState.Empty. Each test builds its own
 * services and works in its own TempDirectory.
 */
using ZalroZa.Models;
using ZalroZa.Services;

namespace ZalroZa.Tests;

public sealed class KioskSetupTests
{
    /// <summary>
    /// This is the baseline in which every check is Ok. The shell already points at explorer.exe
    /// and no update is pending, so each test changes only the fields it means to break.
    /// </summary>
    private static KioskSetupReadinessInput CleanInput() => new(
        LauncherExecutablePath: @"C:\AlnoTro\ZalroZa.exe",
        LauncherExecutablePathValid: true,
        ShellStatus: new KioskShellStatus(KioskShellMode.Explorer, "explorer.exe", null, null),
        ShellRegistryAvailable: true,
        AdminPinConfigured: true,
        SimulatorPathExists: true,
        SimulatorInstallAvailable: true,
        MetaLinkPathExists: true,
        MetaLinkSetupAvailable: true,
        StationState: StationState.ReadyToStart,
        NetworkAvailable: true,
        LauncherUpdateRequired: false,
        SimulatorUpdateRequired: false);

    /// <summary>
    /// Single throws when a kind is missing or repeated, so every lookup also asserts that there is
    /// exactly one check of that kind.
    /// </summary>
    private static KioskSetupCheckResult Check(KioskSetupReadiness readiness, KioskSetupCheckKind kind)
        => readiness.Checks.Single(check => check.Kind == kind);

    [Fact]
    public void CleanInputsAllowEnablingWithoutOverride()
    {
        var readiness = new KioskSetupReadinessService().Evaluate(CleanInput());

        // The count must equal the number of enum members, so adding a check kind that Evaluate
        // never produces fails here.
        Assert.Equal(Enum.GetValues<KioskSetupCheckKind>().Length, readiness.Checks.Count);
        Assert.All(readiness.Checks, check => Assert.Equal(KioskSetupCheckSeverity.Ok, check.Severity));
        Assert.True(readiness.CanAttemptEnableKiosk);
        Assert.False(readiness.RequiresWarningOverride);
    }

    [Fact]
    public void WarningsOnlyRequireAnOverrideAndOfferTheFixActions()
    {
        // Every change here is warning-level: missing simulator and Meta paths, a custom shell, a
        // station that is not ready, no network and a pending simulator update. Together they
        // still allow enabling, but only with the override.
        var readiness = new KioskSetupReadinessService().Evaluate(CleanInput() with
        {
            SimulatorPathExists = false,
            MetaLinkPathExists = false,
            MetaLinkSetupAvailable = false,
            ShellStatus = new KioskShellStatus(KioskShellMode.Custom, "other.exe", null, null),
            StationState = StationState.WaitingForLink,
            NetworkAvailable = false,
            SimulatorUpdateRequired = true
        });

        Assert.True(readiness.CanAttemptEnableKiosk);
        Assert.True(readiness.RequiresWarningOverride);
        Assert.Contains("other.exe", Check(readiness, KioskSetupCheckKind.ShellStatus).Detail);
        Assert.Contains("WaitingForLink", Check(readiness, KioskSetupCheckKind.StationReadiness).Detail);
        // Sequence equality is ordered, so install must be offered before browse. With
        // MetaLinkSetupAvailable false, only browse remains for the Meta path.
        Assert.Equal(
            new[] { KioskSetupActionKind.InstallSimulator, KioskSetupActionKind.BrowseSimulatorPath },
            Check(readiness, KioskSetupCheckKind.SimulatorPath).Actions.Select(action => action.Kind));
        Assert.Equal(
            new[] { KioskSetupActionKind.BrowseMetaLinkPath },
            Check(readiness, KioskSetupCheckKind.MetaLinkPath).Actions.Select(action => action.Kind));
        Assert.Equal(KioskSetupCheckSeverity.Warning, Check(readiness, KioskSetupCheckKind.SimulatorUpdate).Severity);
    }

    [Fact]
    public void HardBlockersStopEnabling()
    {
        var service = new KioskSetupReadinessService();
        // Each pair breaks one baseline field and names the check expected to be Blocked. The
        // null! forces a null ShellStatus through the non-nullable record.
        var blocked = new[]
        {
            (CleanInput() with { LauncherExecutablePathValid = false }, KioskSetupCheckKind.LauncherPath),
            (CleanInput() with { ShellRegistryAvailable = false }, KioskSetupCheckKind.ShellRegistry),
            (CleanInput() with { ShellStatus = null! }, KioskSetupCheckKind.ShellStatus),
            (CleanInput() with { AdminPinConfigured = false }, KioskSetupCheckKind.AdminPin)
        };

        foreach (var (input, kind) in blocked)
        {
            var readiness = service.Evaluate(input);
            // A blocker clears both flags, so the override is never asked for when enabling cannot
            // go ahead.
            Assert.False(readiness.CanAttemptEnableKiosk);
            Assert.False(readiness.RequiresWarningOverride);
            Assert.Equal(KioskSetupCheckSeverity.Blocked, Check(readiness, kind).Severity);
        }
    }

    [Fact]
    public void SetupStateKeepsEveryMarkAcrossReloads()
    {
        using var temp = new TempDirectory();
        var service = new KioskSetupStateService(temp.Path);
        var dismissedAt = new DateTimeOffset(2026, 12, 1, 8, 0, 0, TimeSpan.Zero);

        // One instance writes both marks and a new instance on the same folder reads them, so they
        // must have reached the file rather than stayed in memory.
        service.MarkFirstRunPromptDismissed(dismissedAt);
        service.MarkKioskEnabled(dismissedAt.AddHours(1));

        var reloaded = new KioskSetupStateService(temp.Path).Load();
        Assert.True(reloaded.FirstRunPromptDismissed);
        Assert.Equal(dismissedAt, reloaded.FirstRunPromptDismissedAtUtc);
        Assert.Equal(dismissedAt.AddHours(1), reloaded.KioskEnabledAtUtc);
        // Nothing marked the restore, so its time stays null after the reload.
        Assert.Null(reloaded.ExplorerRestoredAtUtc);
    }

    [Fact]
    public void AMalformedSetupStateFileReadsAsEmpty()
    {
        using var temp = new TempDirectory();
        // The file carries the service's own name but broken JSON, and Load must return Empty
        // rather than throw.
        temp.File(KioskSetupStateService.StateFileName, "{ not json");

        Assert.Equal(KioskSetupState.Empty, new KioskSetupStateService(temp.Path).Load());
    }
}
