/*
 * Runs the station screen of a kiosk launcher that walks a student through starting the
 * MetaLinkPath app, connecting the headset by USB, confirming Link and starting the simulator.
 * Dispatcher timers drive it: fast ticks re-read cheap facts, and full ticks also start a
 * worker-thread scan of the headset, Link and battery whose results are cached. Each pass goes
 * through ApplyWorkflowState, which feeds LinkConfirmationPolicy and StationStatePolicy and
 * repaints only when its fingerprint changes. One contextual button runs whatever the resolved
 * state asks for. Update checks, the offline warning, admin and kiosk-shell actions, volume and
 * power share the window, which refuses to close unless _allowClose is set first.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using ZalroZa.Models;
using ZalroZa.Services;
using ZalroZa.UI;
using ZalroZa.Views;

namespace ZalroZa;

public partial class MainWindow : Window
{
    /// <summary>
    /// How long after Start Training the station shows Launching while the simulator opens.
    /// </summary>
    private static readonly TimeSpan LaunchGracePeriod = TimeSpan.FromSeconds(20);
    /// <summary>
    /// Time CloseProcess is given to end the simulator, both when the student answers that Link is
    /// not active and before Restart Training starts it again.
    /// </summary>
    private static readonly TimeSpan SimulatorCloseGracePeriod = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Before the first USB scan the headset reads as absent; with the check turned off it reads
    /// as unknown, which never drops a confirmed link.
    /// </summary>
    private static readonly UsbHeadsetStatus HeadsetNotCheckedYet = new(UsbHeadsetState.NotDetected, "Checking the USB headset...");
    private static readonly UsbHeadsetStatus HeadsetCheckTurnedOff = new(UsbHeadsetState.CheckFailed, "The USB headset check is turned off.");
    /// <summary>
    /// Link result used until the first scan returns: IsDetected is false and the source is None,
    /// so LinkConfirmationPolicy sees no automatic Link in the first seconds after start.
    /// </summary>
    private static readonly LinkAutoDetectionResult LinkNotCheckedYet = new(false, LinkConfirmationSource.None, "Link has not been checked yet.");
    /// <summary>
    /// Battery reading used until the first scan returns; its Unknown state keeps the battery panel
    /// hidden in ApplyBattery and it carries no charge percent.
    /// </summary>
    private static readonly PcBatteryStatus BatteryNotReadYet = new(PcBatteryState.Unknown, null);

    private readonly LauncherConfig _config;
    private readonly FileLogger _logger;
    private readonly ConfigService _configService;
    private readonly AppLauncher _appLauncher;
    private readonly UsbHeadsetService _headsetService;
    private readonly LinkSessionDetector _linkDetector;
    private readonly PinAuthService _pinAuthService;
    private readonly PowerService _powerService;
    private readonly LauncherUpdateService _launcherUpdateService;
    private readonly SimulatorUpdateService _simulatorUpdateService;
    private readonly KioskShellService _kioskShellService;
    private readonly KioskSetupReadinessService _kioskSetupReadinessService;
    private readonly KioskSetupStateService _kioskSetupStateService;
    private readonly SupportDiagnosticsService _supportDiagnosticsService = new();
    /// <summary>
    /// Holds the last fingerprint handed to it; ApplyWorkflowState repaints only when ShouldApply
    /// returns true for the new fingerprint or the request forces it, so repeated ticks with
    /// nothing new cost no UI work.
    /// </summary>
    private readonly DistinctStateGate<StationUiRefreshFingerprint> _uiRefreshGate = new();
    /// <summary>
    /// Each tick re-reads only the cheap facts (processes, file paths, network) and reuses the
    /// cached scan results.
    /// </summary>
    private readonly DispatcherTimer _fastRefreshTimer = new() { Interval = StationRefreshPolicy.FastRefreshInterval };
    /// <summary>
    /// Each tick also starts the slow USB, Link and battery scan; ApplyStationUi changes its
    /// interval to the pace StationRefreshPolicy gives the current state.
    /// </summary>
    private readonly DispatcherTimer _fullRefreshTimer = new() { Interval = StationRefreshPolicy.ActiveFullRefreshInterval };
    /// <summary>
    /// The interval field is declared near the end of the class; static fields are all set before
    /// any instance exists, so these instance initializers can use them.
    /// </summary>
    private readonly DispatcherTimer _updateCheckTimer = new() { Interval = LauncherUpdateBackgroundCheckInterval };
    /// <summary>
    /// One-shot: its tick stops it, so the startup offline check runs once,
    /// StartupOfflineWarningDelay after the window loads.
    /// </summary>
    private readonly DispatcherTimer _offlineWarningTimer = new() { Interval = StartupOfflineWarningDelay };

    /// <summary>
    /// Read by Window_OnClosing; set just before the launcher closes itself (Explorer, a launcher
    /// update, a power action) and cleared again if a power action throws.
    /// </summary>
    private bool _allowClose;
    /// <summary>
    /// Set by LaunchExecutableAsync when the started path matches MetaLinkPath, then copied into
    /// each refresh request for BuildMetaStep.
    /// </summary>
    private bool _metaLaunchedThisSession;
    /// <summary>
    /// While true the contextual button is disabled and shows _contextualActionBusyText, and the
    /// automatic Link prompt is held back; both values are part of the fingerprint, so entering and
    /// leaving the busy state repaints the button.
    /// </summary>
    private bool _contextualActionInProgress;
    private string _contextualActionBusyText = string.Empty;
    /// <summary>
    /// Latched when the state resolves to SessionLinkLost and passed to StationStatePolicy.Resolve;
    /// a successful simulator launch clears it through ClearRestartRequirement.
    /// </summary>
    private bool _restartRequired;
    /// <summary>
    /// Reentrancy flags for the scan and the update check. Both are read and written on the UI
    /// thread, because the awaits in their methods resume on the dispatcher, so a plain bool is
    /// enough to skip an overlapping run.
    /// </summary>
    private bool _expensiveRefreshRunning;
    private bool _updateCheckRunning;
    /// <summary>
    /// True while the Link confirmation dialog is open, so ApplyWorkflowState does not queue a
    /// second automatic prompt behind it.
    /// </summary>
    private bool _linkPromptOpen;
    /// <summary>
    /// Becomes true when the startup delay ends; until then a dropped connection does not raise the
    /// warning.
    /// </summary>
    private bool _offlineWarningArmed;
    /// <summary>
    /// Network reading from the previous refresh. Starting at true means a station offline from the
    /// first refresh is left to the startup timer rather than treated as a lost connection.
    /// </summary>
    private bool _lastNetworkAvailable = true;
    private bool _syncingVolume;
    /// <summary>
    /// Set just before the simulator is launched and cleared if the launch fails. The snapshot
    /// reports a launch in progress while less than LaunchGracePeriod has passed: requested at 10 s
    /// on the clock, a refresh at 25 s still counts (15 s), one at 30 s no longer does.
    /// </summary>
    private DateTimeOffset? _launchRequestedAtUtc;
    /// <summary>
    /// Set from the update dialog when the user asks to be reminded later; null means no reminder
    /// is pending.
    /// </summary>
    private DateTimeOffset? _launcherUpdateDeferredUntilUtc;
    /// <summary>
    /// Version last offered automatically, so the same simulator update is not offered a second
    /// time.
    /// </summary>
    private string? _promptedSimulatorUpdateVersion;
    /// <summary>
    /// Results of the last slow scan, copied into each refresh request. Null until the first scan
    /// finishes, when ReadStationInputs falls back to the not-checked-yet values;
    /// StartTrainingAsync also refreshes the battery entry.
    /// </summary>
    private UsbHeadsetStatus? _cachedHeadsetStatus;
    private LinkAutoDetectionResult? _cachedLinkDetection;
    private PcBatteryStatus? _cachedPcBatteryStatus;
    /// <summary>
    /// Carried from refresh to refresh: each pass hands it to LinkConfirmationPolicy.Evaluate and
    /// stores the returned state, and ConfirmManually and MarkManualPromptShown also replace it.
    /// </summary>
    private LinkConfirmationRuntimeState _linkState = new();
    /// <summary>
    /// Keeps the last invalidation message for the Link step until a refresh finds Link confirmed;
    /// an empty message from the policy leaves the previous one in place.
    /// </summary>
    private string _linkInvalidationMessage = string.Empty;
    /// <summary>
    /// Values from the previous refresh, fed into the next snapshot so StationStatePolicy can
    /// compare with the last pass; _previousState also drives the transition log.
    /// </summary>
    private StationState? _previousState;
    private bool _previousVrRunning;
    /// <summary>
    /// Last resolved values, kept for handlers that act on what the screen shows: the contextual
    /// button reads _primaryAction, the support dialog the code, the setup wizard the state, and
    /// the chip buttons their chip states.
    /// </summary>
    private StationState _currentState;
    private string _currentSupportCode = string.Empty;
    private ContextualActionKind _primaryAction;
    private AppChipUiState? _metaChipState;
    private AppChipUiState? _simulatorChipState;
    private SimulatorUpdateCheckResult? _pendingSimulatorUpdate;
    private LauncherUpdateCheckResult? _pendingLauncherUpdate;
    /// <summary>
    /// The open offline warning, if any; ShowOfflineWarning and HandleNetworkChange compare against
    /// it to avoid a second dialog and to close this one.
    /// </summary>
    private OfflineNetworkDialog? _offlineDialog;
    /// <summary>
    /// Null when SystemVolumeService could not be created, in which case the volume handlers do
    /// nothing.
    /// </summary>
    private SystemVolumeService? _volumeService;

    public MainWindow(
        LauncherConfig config,
        FileLogger logger,
        ConfigService configService,
        AppLauncher appLauncher,
        UsbHeadsetService headsetService,
        LinkSessionDetector linkDetector,
        PinAuthService pinAuthService,
        PowerService powerService,
        LauncherUpdateService launcherUpdateService,
        SimulatorUpdateService simulatorUpdateService,
        KioskShellService kioskShellService,
        KioskSetupReadinessService kioskSetupReadinessService,
        KioskSetupStateService kioskSetupStateService)
    {
        // Only stores the services; nothing is read or scanned until the window loads.
        _config = config;
        _logger = logger;
        _configService = configService;
        _appLauncher = appLauncher;
        _headsetService = headsetService;
        _linkDetector = linkDetector;
        _pinAuthService = pinAuthService;
        _powerService = powerService;
        _launcherUpdateService = launcherUpdateService;
        _simulatorUpdateService = simulatorUpdateService;
        _kioskShellService = kioskShellService;
        _kioskSetupReadinessService = kioskSetupReadinessService;
        _kioskSetupStateService = kioskSetupStateService;

        // InitializeComponent creates the named XAML elements, so PowerButtonsPanel and the other
        // named controls can only be touched after it.
        InitializeComponent();
        PowerButtonsPanel.Visibility = _config.EnablePowerButtons ? Visibility.Visible : Visibility.Collapsed;

        // Handlers are attached here, but the timers start only in Window_OnLoaded, so no tick
        // runs before the window is shown.
        _fastRefreshTimer.Tick += (_, _) => UpdateWorkflowState(refreshExpensiveChecks: false);
        _fullRefreshTimer.Tick += (_, _) => UpdateWorkflowState(refreshExpensiveChecks: true);
        // CheckForUpdatesAsync wraps both of its checks in try blocks that log failures, so this
        // async lambda has little left to throw.
        _updateCheckTimer.Tick += async (_, _) => await CheckForUpdatesAsync();
        _offlineWarningTimer.Tick += (_, _) =>
        {
            // From here on a lost connection warns at once; at start the station gets this long to
            // connect before it warns.
            _offlineWarningTimer.Stop();
            _offlineWarningArmed = true;
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                ShowOfflineWarning(connectionLost: false);
            }
        };
    }

    private async void Window_OnLoaded(object sender, RoutedEventArgs e)
    {
        // Volume first, then one forced refresh so the screen is filled before the first tick;
        // forceApply makes the gate apply this first fingerprint.
        InitializeVolume();
        UpdateWorkflowState(refreshExpensiveChecks: true, forceApply: true);
        _fastRefreshTimer.Start();
        _fullRefreshTimer.Start();
        _updateCheckTimer.Start();
        _offlineWarningTimer.Start();

        // The first-run wizard is modal; the update check below waits until it closes, while the
        // timers keep refreshing inside the dialog's loop.
        ShowFirstRunSetupIfNeeded();
        await CheckForUpdatesAsync();
    }

    /// <summary>
    /// As the account's shell the launcher must survive Alt+F4; only its own exits (Explorer,
    /// an update, shutting down) set _allowClose first.
    /// </summary>
    private void Window_OnClosing(object? sender, CancelEventArgs e)
    {
        if (!_allowClose)
        {
            e.Cancel = true;
        }
    }

    private void Window_OnClosed(object? sender, EventArgs e)
    {
        // Timers are stopped so no tick touches the closed window's controls, and the volume
        // service is released.
        _fastRefreshTimer.Stop();
        _fullRefreshTimer.Stop();
        _updateCheckTimer.Stop();
        _offlineWarningTimer.Stop();
        _volumeService?.Dispose();
        _logger.Info("Launcher window closed.");
    }

    /// <summary>
    /// Cheap readings are taken on every call. The USB scan, Link scan and battery reading are
    /// slow, so when asked for they run on a worker thread and the screen is built again from
    /// their cached results when they finish.
    /// </summary>
    private void UpdateWorkflowState(bool refreshExpensiveChecks, bool forceApply = false)
    {
        // The request captures the caches as they are now, so this call paints from the last scan
        // at once; the scan, if asked for, repaints when it finishes.
        var request = CreateRefreshRequest(refreshExpensiveChecks, forceApply);
        ApplyWorkflowState(request);
        if (refreshExpensiveChecks)
        {
            // Not awaited: errors are caught and logged inside RefreshExpensiveChecksAsync.
            _ = RefreshExpensiveChecksAsync(request);
        }
    }

    private WorkflowRefreshRequest CreateRefreshRequest(bool refreshExpensiveChecks, bool forceApply)
        => new(refreshExpensiveChecks, forceApply, _cachedHeadsetStatus, _cachedLinkDetection, _cachedPcBatteryStatus, _metaLaunchedThisSession);

    /// <summary>
    /// Only one scan runs at a time; a request while one runs is served by that scan's result.
    /// </summary>
    private async Task RefreshExpensiveChecksAsync(WorkflowRefreshRequest request)
    {
        // Example: a full tick comes while a Check Again scan is running; it returns here at once,
        // and the running scan's apply brings the screen up to date.
        if (_expensiveRefreshRunning)
        {
            return;
        }

        _expensiveRefreshRunning = true;
        try
        {
            // All three slow reads run in one worker task; with the USB check turned off the
            // headset scan is skipped and the turned-off status is used.
            var (headset, link, battery) = await Task.Run(() => (
                _config.EnableHeadsetUsbCheck
                    ? _headsetService.GetStatus(_config.HeadsetUsbHints, _config.HeadsetUsbPoweredOnHints)
                    : HeadsetCheckTurnedOff,
                _linkDetector.Detect(_config.LinkAutoDetectProcessNames, _config.LinkAutoDetectPathHints),
                _powerService.GetBatteryStatus()));

            // Caches are written before the apply so later fast ticks build from these results
            // too.
            _cachedHeadsetStatus = headset;
            _cachedLinkDetection = link;
            _cachedPcBatteryStatus = battery;
            // The request keeps its ForceApply, so a Check Again scan always repaints;
            // MetaLaunchedThisSession is read again because a launch may have finished during the
            // scan.
            ApplyWorkflowState(request with
            {
                CachedHeadsetStatus = headset,
                CachedLinkDetection = link,
                CachedPcBatteryStatus = battery,
                MetaLaunchedThisSession = _metaLaunchedThisSession
            });
        }
        catch (Exception ex)
        {
            _logger.Error("Station checks failed.", ex);
        }
        finally
        {
            // Cleared even after a failed scan, so the next full tick can try again.
            _expensiveRefreshRunning = false;
        }
    }

    private void ApplyWorkflowState(WorkflowRefreshRequest request)
    {
        // The whole pass runs inside the probe, which gets the logger and SlowOperationThreshold
        // to report slow refreshes.
        UiPerformanceProbe.Measure(_logger, "Station refresh", UiPerformanceProbe.SlowOperationThreshold, () =>
        {
            var inputs = ReadStationInputs(request);
            var nowUtc = DateTimeOffset.UtcNow;
            // Both Detected and PoweredOn count as connected; NotDetected, CheckFailed and any
            // other state do not.
            var headsetConnected = inputs.HeadsetStatus.State is UsbHeadsetState.Detected or UsbHeadsetState.PoweredOn;
            // The policy gets its previous state and the config's fallback delay in seconds; for
            // example 15 in LinkAutoFallbackPromptDelaySeconds becomes a 15-second TimeSpan.
            var decision = LinkConfirmationPolicy.Evaluate(
                _linkState,
                new LinkConfirmationInputs
                {
                    MetaRunning = inputs.MetaRunning,
                    VrRunning = inputs.VrRunning,
                    HeadsetConnected = headsetConnected,
                    HeadsetState = inputs.HeadsetStatus.State,
                    AutoLinkDetectedNow = inputs.AutoLinkDetection.IsDetected,
                    AutoDetectionSource = inputs.AutoLinkDetection.Source,
                    NowUtc = nowUtc
                },
                TimeSpan.FromSeconds(_config.LinkAutoFallbackPromptDelaySeconds));
            // The new Link state replaces the old one before anything reads it, so the rest of
            // this pass and the next one build on the same decision.
            _linkState = decision.State;
            if (decision.LinkConfirmed)
            {
                _linkInvalidationMessage = string.Empty;
            }
            else if (decision.InvalidationMessage.Length > 0)
            {
                _linkInvalidationMessage = decision.InvalidationMessage;
                _logger.Warning(decision.InvalidationMessage);
            }

            // Fixed inputs for the state policy. The last field is true only when a launch was
            // requested and LaunchGracePeriod has not yet run out.
            var snapshot = new StationSnapshot(
                inputs.MetaPathExists,
                inputs.VrPathExists,
                inputs.MetaRunning,
                inputs.VrRunning,
                decision.LinkConfirmed,
                inputs.AutoLinkDetection.IsDetected,
                decision.State.SessionLinkConfirmed,
                decision.State.ConfirmationSource,
                decision.FallbackPromptPending,
                decision.ShouldShowManualPrompt,
                _config.EnableHeadsetUsbCheck,
                inputs.HeadsetStatus,
                headsetConnected,
                PcPowerStartPolicy.RequiresCordPower(inputs.PcBatteryStatus),
                _previousState,
                _previousVrRunning,
                _launchRequestedAtUtc is { } requestedAt && nowUtc - requestedAt < LaunchGracePeriod);

            // _restartRequired goes in from earlier passes, so a station latched by
            // SessionLinkLost keeps resolving with that flag.
            var state = StationStatePolicy.Resolve(snapshot, _restartRequired);
            if (state == StationState.SessionLinkLost)
            {
                // The simulator lost its headset mid-session; it must be restarted even once Link is
                // back, until the next launch clears this.
                _restartRequired = true;
            }

            // Only transitions are logged, so steady ticks add nothing to the log.
            if (state != _previousState)
            {
                _logger.Info($"Station state: {_previousState?.ToString() ?? "none"} -> {state}.");
            }

            var definition = GetStateDefinition(state);
            var metaStep = ReadinessStepBuilder.BuildMetaStep(snapshot, request.MetaLaunchedThisSession);
            var headsetStep = ReadinessStepBuilder.BuildHeadsetStep(snapshot);
            var linkStep = ReadinessStepBuilder.BuildLinkStep(snapshot, _linkInvalidationMessage);
            var primaryAction = StationStatePolicy.GetPrimaryAction(state);
            var metaChip = BuildChipState(inputs.MetaChip, "Meta Link");
            var simulatorChip = BuildChipState(inputs.SimulatorChip, "VR X-Ray Simulator");

            // The fingerprint holds every value the screen shows. Detail and recovery are joined
            // with a space and trimmed, so an empty recovery leaves no trailing space; the live
            // warning text is fixed.
            var fingerprint = new StationUiRefreshFingerprint(
                inputs.NetworkAvailable,
                inputs.PcBatteryStatus,
                _linkInvalidationMessage,
                _contextualActionInProgress,
                _contextualActionBusyText,
                state,
                definition.Severity,
                definition.Headline,
                $"{definition.Detail} {definition.RecoveryInstruction}".Trim(),
                definition.RecommendedActionLabel,
                definition.SupportCode,
                definition.SystemStatusText,
                definition.SystemStatusColorHex,
                definition.HeaderMetaText,
                "Training is live. Keep the headset's cable plugged in and Meta Link open until you finish.",
                inputs.VrRunning,
                ToFingerprint(metaStep),
                ToFingerprint(headsetStep),
                ToFingerprint(linkStep),
                primaryAction,
                ContextualActionFeedback.GetLabel(primaryAction),
                inputs.MetaPathExists,
                inputs.VrPathExists,
                metaChip,
                simulatorChip,
                StationRefreshPolicy.GetFullRefreshInterval(state));

            // These fields are stored on every pass, whether or not the screen is repainted, so
            // handlers always see the latest resolution.
            _previousState = state;
            _previousVrRunning = inputs.VrRunning;
            _currentState = state;
            _currentSupportCode = definition.SupportCode;
            _primaryAction = primaryAction;
            _metaChipState = metaChip;
            _simulatorChipState = simulatorChip;

            // ForceApply comes from the request: the first refresh, Recheck and Check Again set
            // it.
            if (_uiRefreshGate.ShouldApply(fingerprint, request.ForceApply))
            {
                ApplyStationUi(fingerprint, definition, metaStep, headsetStep, linkStep, inputs);
            }

            // Network changes are handled on every pass, even when the fingerprint did not change.
            HandleNetworkChange(inputs.NetworkAvailable);

            // Other dialogs come first: the prompt waits for the next refresh after they close.
            if (decision.ShouldShowManualPrompt && !_linkPromptOpen && !_contextualActionInProgress && OwnedWindows.Count == 0)
            {
                // Marked shown before the prompt is queued, so a refresh that runs before it opens
                // does not queue a second one. InvokeAsync runs the prompt after this pass returns
                // rather than inside it.
                _linkState = LinkConfirmationPolicy.MarkManualPromptShown(_linkState);
                Dispatcher.InvokeAsync(ShowAutomaticLinkPromptAsync);
            }
        });
    }

    /// <summary>
    /// Cheap, synchronous reads only: process checks, file existence and the network flag. Slow
    /// results come from the request; a missing cache falls back to the not-checked-yet values, or
    /// to the turned-off headset status when that check is disabled.
    /// </summary>
    private StationSnapshotInputs ReadStationInputs(WorkflowRefreshRequest request)
    {
        var metaRunning = _appLauncher.IsProcessRunning(_config.MetaLinkPath);
        var vrRunning = _appLauncher.IsProcessRunning(_config.VrSimPath);
        return new StationSnapshotInputs(
            NetworkInterface.GetIsNetworkAvailable(),
            File.Exists(_config.MetaLinkPath),
            File.Exists(_config.VrSimPath),
            metaRunning,
            vrRunning,
            request.CachedHeadsetStatus ?? (_config.EnableHeadsetUsbCheck ? HeadsetNotCheckedYet : HeadsetCheckTurnedOff),
            request.CachedLinkDetection ?? LinkNotCheckedYet,
            request.CachedPcBatteryStatus ?? BatteryNotReadYet,
            ReadChip(_config.MetaLinkPath, metaRunning),
            ReadChip(_config.VrSimPath, vrRunning));
    }

    private AppChipRefreshSnapshot ReadChip(string path, bool isRunning)
    {
        // A stopped app needs no window lookup, so every flag is false.
        if (!isRunning)
        {
            return new AppChipRefreshSnapshot(false, false, false, false);
        }

        try
        {
            var (hasWindow, visible) = _appLauncher.InspectMainWindow(path);
            return new AppChipRefreshSnapshot(true, hasWindow, visible, false);
        }
        catch (Exception)
        {
            // The chip says the window could not be checked; this runs twice a second, so it is
            // not logged.
            return new AppChipRefreshSnapshot(true, false, false, true);
        }
    }

    /// <summary>
    /// Turns a chip reading into its button text and tooltip. A running app with an on-screen,
    /// non-minimized window offers Minimize; one whose window is hidden or minimized offers Show;
    /// no window yet, or a failed check, shows only Running.
    /// </summary>
    private static AppChipUiState BuildChipState(AppChipRefreshSnapshot chip, string displayName)
    {
        if (!chip.IsRunning)
        {
            return new AppChipUiState(false, false, "Not running", $"{displayName} is not running.");
        }

        if (chip.InspectionFailed || !chip.HasWindow)
        {
            return new AppChipUiState(false, false, "Running", chip.InspectionFailed
                ? $"The {displayName} window could not be checked."
                : $"{displayName} has no window yet.");
        }

        return chip.HasVisibleNonMinimizedWindow
            ? new AppChipUiState(true, true, "Minimize", $"Minimize {displayName}.")
            : new AppChipUiState(false, true, "Show", $"Show {displayName}.");
    }

    /// <summary>
    /// Tips are flattened into one "Title:Body|Title:Body" string, so an edit to any tip changes
    /// the fingerprint.
    /// </summary>
    private static ReadinessStepFingerprint ToFingerprint(ReadinessStepViewModel step)
        => new(
            step.State,
            step.ChipText,
            step.Detail,
            step.Glyph,
            step.InstructionText,
            step.RecoveryText,
            string.Join("|", step.Tips.Select(tip => $"{tip.Title}:{tip.Body}")));

    /// <summary>
    /// Writes every visible field from the fingerprint; it runs only when the gate lets a changed
    /// or forced fingerprint through.
    /// </summary>
    private void ApplyStationUi(
        StationUiRefreshFingerprint view,
        StateDefinition definition,
        ReadinessStepViewModel metaStep,
        ReadinessStepViewModel headsetStep,
        ReadinessStepViewModel linkStep,
        StationSnapshotInputs inputs)
    {
        StationMetaText.Text = view.HeaderMetaText;
        SetSystemState(view.SystemStatusText, view.SystemStatusColorHex);
        NetworkIconText.Text = view.NetworkAvailable ? "📶 Online" : "📶 Offline";
        NetworkIconText.Foreground = view.NetworkAvailable ? WifiOnlineBrush : WifiOfflineBrush;
        ApplyBattery(view.PcBatteryStatus);

        var (badgeBackground, badgeForeground) = GetSeverityBrushes(view.Severity);
        SetBadge(StatusBadge, StatusBadgeText, GetSeverityLabel(view.Severity), badgeBackground, badgeForeground);
        HeadlineText.Text = view.Headline;
        GuidanceText.Text = view.GuidanceText;
        RecommendedActionText.Text = view.RecommendedActionLabel;
        LiveWarningText.Text = view.LiveWarningText;
        LiveWarningPanel.Visibility = view.ShowLiveWarning ? Visibility.Visible : Visibility.Collapsed;

        // The three checklist rows share ApplyStep; each passes its own named controls.
        ApplyStep(metaStep, MetaStepMarker, MetaStepGlyphText, MetaStepChip, MetaStepChipText, MetaStepDetailText, MetaStepInstructionText, MetaStepRecoveryText, MetaStepTips);
        ApplyStep(headsetStep, HeadsetStepMarker, HeadsetStepGlyphText, HeadsetStepChip, HeadsetStepChipText, HeadsetStepDetailText, HeadsetStepInstructionText, HeadsetStepRecoveryText, HeadsetStepTips);
        ApplyStep(linkStep, LinkStepMarker, LinkStepGlyphText, LinkStepChip, LinkStepChipText, LinkStepDetailText, LinkStepInstructionText, LinkStepRecoveryText, LinkStepTips);

        // While an action runs the button keeps the busy look that SetContextualActionBusyState gave it.
        ContextualActionButton.Visibility = view.PrimaryAction == ContextualActionKind.None && !view.ContextualActionInProgress
            ? Visibility.Collapsed
            : Visibility.Visible;
        ContextualActionButton.IsEnabled = !view.ContextualActionInProgress;
        ContextualActionText.Text = view.ContextualActionInProgress ? view.ContextualActionBusyText : view.PrimaryActionLabel;
        ContextualActionIconText.Text = view.ContextualActionInProgress ? "⏳" : ContextualActionFeedback.GetGlyph(view.PrimaryAction);

        // The support code staff quote is shown with its description as tooltip.
        SupportCodeText.Text = view.SupportCode;
        SupportCodeText.ToolTip = definition.SupportDescription;
        ApplyChip(MetaChipButton, MetaChipDot, MetaChipText, view.MetaChipVisible, view.MetaChip, inputs.MetaChip.IsRunning);
        ApplyChip(SimulatorChipButton, SimulatorChipDot, SimulatorChipText, view.SimulatorChipVisible, view.SimulatorChip, inputs.SimulatorChip.IsRunning);

        // Setting Interval restarts the timer, so it is set only when the state asks for another pace.
        if (_fullRefreshTimer.Interval != view.FullRefreshInterval)
        {
            _fullRefreshTimer.Interval = view.FullRefreshInterval;
        }
    }

    private static void ApplyStep(
        ReadinessStepViewModel step,
        Border marker,
        TextBlock glyph,
        Border chip,
        TextBlock chipText,
        TextBlock detail,
        TextBlock instruction,
        TextBlock recovery,
        ItemsControl tips)
    {
        // Step states map onto the badge severities: Complete is styled as success, InProgress as
        // info, Pending as warning, and any other state as an error.
        var (background, foreground) = GetSeverityBrushes(step.State switch
        {
            ReadinessStepState.Complete => StationSeverity.Success,
            ReadinessStepState.InProgress => StationSeverity.Info,
            ReadinessStepState.Pending => StationSeverity.Warning,
            _ => StationSeverity.Error
        });
        SetChecklistMarker(marker, glyph, step.Glyph, background, foreground);
        SetBadge(chip, chipText, step.ChipText, background, foreground);
        detail.Text = step.Detail;
        instruction.Text = step.InstructionText;
        recovery.Text = step.RecoveryText;
        // The recovery line collapses when there is no recovery text, so rows without one take no
        // extra space.
        recovery.Visibility = string.IsNullOrEmpty(step.RecoveryText) ? Visibility.Collapsed : Visibility.Visible;
        tips.ItemsSource = step.Tips;
    }

    /// <summary>
    /// Visibility comes from the fingerprint and the dot colour from whether the process runs,
    /// apart from the chip's enabled state.
    /// </summary>
    private static void ApplyChip(Button button, System.Windows.Shapes.Ellipse dot, TextBlock text, bool visible, AppChipUiState chip, bool isRunning)
    {
        button.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        button.IsEnabled = chip.IsEnabled;
        button.ToolTip = chip.ToolTip;
        text.Text = chip.ActionText;
        dot.Fill = isRunning ? ChipRunningBrush : ChipStoppedBrush;
    }

    /// <summary>
    /// Hidden when the PC has no battery or its state is unknown; on battery the colour follows
    /// the charge.
    /// </summary>
    private void ApplyBattery(PcBatteryStatus status)
    {
        // Example: PluggedIn at 37% shows the plug and 37% in the charging colour; OnBattery at
        // 12% is critical, at 30% warning, at 41% healthy. A null percent drops the number and, on
        // battery, matches neither relational pattern, so it gets the healthy colour.
        var shown = status.State is PcBatteryState.OnBattery or PcBatteryState.PluggedIn;
        BatteryPanel.Visibility = shown ? Visibility.Visible : Visibility.Collapsed;
        if (!shown)
        {
            return;
        }

        var percent = status.ChargePercent is { } charge ? $" {charge}%" : string.Empty;
        BatteryText.Text = status.State == PcBatteryState.PluggedIn ? $"🔌{percent}" : $"🔋{percent}";
        BatteryText.Foreground = status.State == PcBatteryState.PluggedIn
            ? BatteryChargingBrush
            : status.ChargePercent switch
            {
                <= 15 => BatteryCriticalBrush,
                <= 40 => BatteryWarningBrush,
                _ => BatteryHealthyBrush
            };
    }

    /// <summary>
    /// Any severity beyond the three named ones is drawn with the error brushes, matching the
    /// PROBLEM label.
    /// </summary>
    private static (SolidColorBrush Background, SolidColorBrush Foreground) GetSeverityBrushes(StationSeverity severity) => severity switch
    {
        StationSeverity.Success => (SuccessBadgeBackground, SuccessBadgeForeground),
        StationSeverity.Info => (InfoBadgeBackground, InfoBadgeForeground),
        StationSeverity.Warning => (WarningBadgeBackground, WarningBadgeForeground),
        _ => (ErrorBadgeBackground, ErrorBadgeForeground)
    };

    private static string GetSeverityLabel(StationSeverity severity) => severity switch
    {
        StationSeverity.Success => "READY",
        StationSeverity.Info => "IN PROGRESS",
        StationSeverity.Warning => "ACTION NEEDED",
        _ => "PROBLEM"
    };

    /// <summary>
    /// One definition per state: what the screen says, the support code staff quote, and the
    /// header's status. The severity comes from the state policy, so the badge and the table agree.
    /// </summary>
    private StateDefinition GetStateDefinition(StationState state)
    {
        // Tuple order is code, headline, detail, recovery, recommended action, support description
        // and header status text. The discard arm covers every state not listed, which is shown as
        // ready.
        var (code, headline, detail, recovery, recommended, supportDescription, statusText) = state switch
        {
            StationState.MetaLinkMissing => ("ML-01", "Meta Link is not installed",
                "This station cannot find Meta Horizon Link.", "Staff need to install it or set its path in kiosk setup.",
                "Get Support to have this station fixed.", "Meta Link executable not found at the configured path.", "Setup needed"),
            StationState.SimulatorMissing => ("SIM-01", "The simulator is not installed",
                "This station cannot find VR X-Ray Simulator.", "Staff need to install it or set its path in kiosk setup.",
                "Get Support to have this station fixed.", "Simulator executable not found at the configured path.", "Setup needed"),
            StationState.SessionLinkLost => ("LNK-02", "The headset lost Link",
                "Training is running, but Link to the headset dropped.", "Put on the headset, turn Link back on, then confirm it.",
                "Confirm Link once it is back.", "Link was lost while the simulator was running.", "Link lost"),
            StationState.RestartRequired => ("SIM-02", "Restart training",
                "Link is back, but the simulator lost the headset during the session.", "Restart training so the simulator finds the headset again.",
                "Restart Training.", "The simulator must restart after Link dropped mid-session.", "Restart needed"),
            StationState.SessionLiveHealthy => ("LIVE", "Training is running",
                "The simulator is running with the headset on Link.", string.Empty,
                "Put on the headset and train.", "Session live.", "Training live"),
            StationState.Launching => ("SIM-03", "Starting training",
                "VR X-Ray Simulator is opening.", "This can take up to a minute.",
                "Wait for the simulator to open.", "Simulator launch requested.", "Starting"),
            StationState.MetaLinkNotRunning => ("ML-02", "Start Meta Link",
                "Meta Link must be running before the headset can connect.", string.Empty,
                "Press Start Meta Link.", "Meta Link is installed but not running.", "Waiting for Meta Link"),
            StationState.HeadsetNotConnected => ("USB-01", "Connect the headset",
                "No headset is connected to this PC by USB.", "Plug the headset's Link cable into this PC, then check again.",
                "Connect the headset, then press Check Again.", "Headset not found on USB.", "Waiting for headset"),
            StationState.WaitingForLink => ("LNK-01", "Turn on Link in the headset",
                "Put on the headset and turn on Link.", "When Link is active, confirm it here.",
                "Turn on Link, then press Confirm Link.", "Link not yet confirmed.", "Waiting for Link"),
            StationState.CordPowerRequired => ("PWR-01", "Plug in the PC",
                "This PC is running on battery.", "Plug in its power cord before training.",
                "Plug in the power cord, then press Check Again.", "PC on battery power.", "Plug in power"),
            _ => ("READY", "Ready to train",
                "Meta Link, the headset and Link are ready.", string.Empty,
                "Press Start Training.", "Station ready.", "Ready")
        };

        var severity = StationStatePolicy.GetSeverity(state);
        // A blank StationId falls back to the Windows machine name in the header; the header's dot
        // colour is picked by the same four-way severity split as the badges.
        var stationName = string.IsNullOrWhiteSpace(_config.StationId) ? Environment.MachineName : _config.StationId;
        return new StateDefinition(
            code,
            headline,
            detail,
            recovery,
            recommended,
            supportDescription,
            severity,
            statusText,
            severity switch
            {
                StationSeverity.Success => "#3BAE53",
                StationSeverity.Info => "#30476C",
                StationSeverity.Warning => "#D9A44A",
                _ => "#D94A4A"
            },
            $"Station {stationName} · {_config.ReleaseChannel}");
    }

    private async void ContextualActionButton_OnClick(object sender, RoutedEventArgs e)
    {
        // The action is read once before any await, so the error text names the action that ran
        // even if a refresh changes _primaryAction meanwhile.
        var action = _primaryAction;
        try
        {
            await RunContextualActionWithFeedbackAsync(action, () => RunContextualActionAsync(action));
        }
        catch (Exception ex)
        {
            _logger.Error($"Contextual action '{action}' failed.", ex);
            ShowError($"{ContextualActionFeedback.GetLabel(action)} did not work.\n\n{ex.Message}");
        }
    }

    /// <summary>
    /// Maps the state's primary action onto its handler; None and any action not listed do nothing.
    /// </summary>
    private Task RunContextualActionAsync(ContextualActionKind action)
    {
        switch (action)
        {
            case ContextualActionKind.StartMetaLink:
                // Meta Link only has to run in the background; the student stays on this screen.
                return LaunchExecutableAsync(_config.MetaLinkPath, "Meta Link", ProcessWindowStyle.Minimized, ensureMinimized: true);
            case ContextualActionKind.ConfirmLink:
                return ConfirmLinkAsync();
            case ContextualActionKind.StartTraining:
                return StartTrainingAsync();
            case ContextualActionKind.RestartTraining:
                return RestartTrainingAsync();
            case ContextualActionKind.CheckAgain:
                // Check Again runs the slow scan directly with a forced apply; if a scan is
                // already running it returns at once and that scan repaints.
                return RefreshExpensiveChecksAsync(CreateRefreshRequest(refreshExpensiveChecks: true, forceApply: true));
            case ContextualActionKind.GetSupport:
                ShowSupportDialog();
                return Task.CompletedTask;
            default:
                return Task.CompletedTask;
        }
    }

    /// <summary>
    /// "Not Yet" means the headset is not on Link, so a running simulator is closed rather than
    /// left running without its headset.
    /// </summary>
    private async Task ConfirmLinkAsync()
    {
        var dialog = new LinkConfirmationDialog { Owner = this };
        // The flag is set around the modal dialog and cleared in finally, so a dialog failure
        // cannot leave the automatic prompt blocked.
        _linkPromptOpen = true;
        try
        {
            dialog.ShowDialog();
        }
        finally
        {
            _linkPromptOpen = false;
        }

        // A yes records a manual confirmation in the Link state; the next refresh reads it.
        if (dialog.IsLinkActive)
        {
            _linkState = LinkConfirmationPolicy.ConfirmManually(_linkState);
            _logger.Info("Link confirmed manually.");
            return;
        }

        // With no simulator running, a no only closes the dialog.
        if (_appLauncher.IsProcessRunning(_config.VrSimPath))
        {
            _logger.Info("Link not active: closing the simulator.");
            await Task.Run(() => _appLauncher.CloseProcess(_config.VrSimPath, SimulatorCloseGracePeriod));
        }
    }

    /// <summary>
    /// Automatic prompt queued by ApplyWorkflowState; it takes the same path as the button, but a
    /// failure is only logged, with no message box over the station.
    /// </summary>
    private async Task ShowAutomaticLinkPromptAsync()
    {
        try
        {
            await RunContextualActionWithFeedbackAsync(ContextualActionKind.ConfirmLink, ConfirmLinkAsync);
        }
        catch (Exception ex)
        {
            _logger.Error("Link confirmation prompt failed.", ex);
        }
    }

    /// <summary>
    /// The battery is read fresh here: the cached reading can be seconds old, and a pulled cord is
    /// what the check is for.
    /// </summary>
    private async Task StartTrainingAsync()
    {
        var battery = await Task.Run(_powerService.GetBatteryStatus);
        _cachedPcBatteryStatus = battery;
        // On battery the launch is refused and the fresh reading stays cached, so the next refresh
        // shows the plug-in state.
        if (PcPowerStartPolicy.RequiresCordPower(battery))
        {
            MessageBox.Show(
                this,
                "This PC is running on battery. Plug in its power cord before starting training.",
                "Plug In Power",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
            return;
        }

        // Timestamp first, so a refresh during the launch already counts it as starting; a failed
        // launch clears it so the station does not claim to be starting.
        _launchRequestedAtUtc = DateTimeOffset.UtcNow;
        if (!await LaunchExecutableAsync(_config.VrSimPath, "VR X-Ray Simulator"))
        {
            _launchRequestedAtUtc = null;
        }
    }

    /// <summary>
    /// Closes, then starts through StartTrainingAsync, so the battery check applies again: on
    /// battery the simulator stays closed and only the message appears.
    /// </summary>
    private async Task RestartTrainingAsync()
    {
        await Task.Run(() => _appLauncher.CloseProcess(_config.VrSimPath, SimulatorCloseGracePeriod));
        await StartTrainingAsync();
    }

    /// <summary>
    /// Called when the simulator has been launched again, which is what the restart asked for.
    /// </summary>
    private void ClearRestartRequirement()
    {
        // The restart flag drops here and is latched again by a new SessionLinkLost.
        _restartRequired = false;
    }

    private void MetaChipButton_OnClick(object sender, RoutedEventArgs e) => ToggleAppWindow(_config.MetaLinkPath, _metaChipState);

    private void SimulatorChipButton_OnClick(object sender, RoutedEventArgs e) => ToggleAppWindow(_config.VrSimPath, _simulatorChipState);

    /// <summary>
    /// A window on screen is minimized; a minimized or hidden one is brought back.
    /// </summary>
    private void ToggleAppWindow(string path, AppChipUiState? chip)
    {
        // A null chip, before the first refresh, counts as not visible, so the click tries to show
        // the window. Failures are logged only.
        try
        {
            if (chip?.IsVisible == true)
            {
                _appLauncher.MinimizeMainWindow(path);
            }
            else
            {
                _appLauncher.ShowMainWindow(path);
            }
        }
        catch (Exception ex)
        {
            _logger.Warning($"Could not change the window of '{path}': {ex.Message}");
        }

        // A cheap refresh follows so the chip text switches between Minimize and Show at once.
        UpdateWorkflowState(refreshExpensiveChecks: false);
    }

    private void AdminButton_OnClick(object sender, RoutedEventArgs e)
    {
        // A failed shell read gives null plus the error text, which the dialog receives to show.
        var shellStatus = TryGetKioskShellStatus(out var error);
        var dialog = new AdminDialog(shellStatus, error) { Owner = this };
        if (dialog.ShowDialog() != true)
        {
            return;
        }

        var action = dialog.SelectedAction;
        if (action == AdminDialogAction.Recheck)
        {
            // Recheck changes nothing on the PC, so it runs without the PIN and forces a full scan
            // and repaint.
            UpdateWorkflowState(refreshExpensiveChecks: true, forceApply: true);
            return;
        }

        // Every other action changes what the account starts into, so each asks for the PIN.
        if (action == AdminDialogAction.None || !ConfirmAdminPinForShellAction())
        {
            return;
        }

        // EnableKiosk passes pinRequired false because the PIN was just checked.
        switch (action)
        {
            case AdminDialogAction.OpenWindows:
                OpenWindowsForCurrentSession();
                break;
            case AdminDialogAction.EnableKiosk:
                ShowKioskSetupWizard("Admin", pinRequired: false);
                break;
            case AdminDialogAction.RemoveKiosk:
                RestoreExplorerShell();
                break;
        }
    }

    /// <summary>
    /// The first start of a customer station opens the setup wizard once; closing it counts as
    /// dismissing it, so it does not come back at the next start.
    /// </summary>
    private void ShowFirstRunSetupIfNeeded()
    {
        // Skipped when the customer setup flow is off or a dismissal was saved at an earlier
        // start.
        if (!_config.EnableCustomerSetupFlow || _kioskSetupStateService.Load().FirstRunPromptDismissed)
        {
            return;
        }

        ShowKioskSetupWizard("FirstRun", pinRequired: true);
        try
        {
            // Recorded whether or not kiosk mode was enabled; a save failure is only logged, so
            // the wizard would open again at the next start.
            _kioskSetupStateService.MarkFirstRunPromptDismissed();
        }
        catch (Exception ex)
        {
            _logger.Error("Could not save the kiosk setup state.", ex);
        }
    }

    /// <summary>
    /// From the admin menu the PIN was asked before the wizard; on first run it is asked before
    /// enabling.
    /// </summary>
    private void ShowKioskSetupWizard(string actionSource, bool pinRequired)
    {
        // The wizard calls back into this window: EvaluateKioskSetupReadiness to recheck and
        // HandleKioskSetupActionAsync for its buttons.
        var dialog = new KioskSetupDialog(EvaluateKioskSetupReadiness, HandleKioskSetupActionAsync) { Owner = this };
        dialog.ShowDialog();
        // Kiosk mode is enabled only when the wizard asked for it and, on first run, the PIN
        // checks out.
        if (dialog.ShouldEnableKiosk && (!pinRequired || ConfirmAdminPinForShellAction()))
        {
            EnableKioskShell(actionSource);
        }
    }

    /// <summary>
    /// Gathers every fact the readiness service needs. When the shell status cannot be read, null
    /// goes in with a false flag beside it; pending updates count only when their last check found
    /// one.
    /// </summary>
    private KioskSetupReadiness EvaluateKioskSetupReadiness()
    {
        var launcherPath = GetLauncherExecutablePath();
        var shellStatus = TryGetKioskShellStatus(out _);
        return _kioskSetupReadinessService.Evaluate(new KioskSetupReadinessInput(
            launcherPath,
            KioskShellService.IsLauncherPathValid(launcherPath),
            shellStatus!,
            shellStatus is not null,
            !string.IsNullOrWhiteSpace(_config.AdminPinHash),
            File.Exists(_config.VrSimPath),
            _simulatorUpdateService.IsEnabled,
            File.Exists(_config.MetaLinkPath),
            !string.IsNullOrWhiteSpace(_config.MetaLinkSetupUrl),
            _currentState,
            NetworkInterface.GetIsNetworkAvailable(),
            _pendingLauncherUpdate?.IsUpdateAvailable == true,
            _pendingSimulatorUpdate?.IsUpdateAvailable == true));
    }

    /// <summary>
    /// Keeps the latest check for the wizard and the setup install. With promptUser, an available
    /// update is offered once per version, and only while the simulator is closed; a version
    /// skipped because the simulator ran is offered at the next check.
    /// </summary>
    private void SetPendingSimulatorUpdate(SimulatorUpdateCheckResult result, bool promptUser)
    {
        // Example: version X is found while the simulator runs; nothing is recorded, so the next
        // timer check offers X. Once offered, X is remembered and not offered again, even if the
        // user said no.
        _pendingSimulatorUpdate = result;
        if (!promptUser
            || !result.IsUpdateAvailable
            || result.Manifest is null
            || result.Manifest.Version == _promptedSimulatorUpdateVersion
            || _appLauncher.IsProcessRunning(_config.VrSimPath))
        {
            return;
        }

        _promptedSimulatorUpdateVersion = result.Manifest.Version;
        // Not awaited; InstallOfferedSimulatorUpdateAsync catches and reports its own errors.
        _ = InstallOfferedSimulatorUpdateAsync(result.Manifest);
    }

    private async Task InstallOfferedSimulatorUpdateAsync(SimulatorUpdateManifest manifest)
    {
        try
        {
            await DownloadAndLaunchSimulatorUpdateAsync(manifest, this, confirmFirst: true);
        }
        catch (Exception ex)
        {
            _logger.Error("Simulator update failed.", ex);
            ShowError($"The simulator update could not be installed.\n\n{ex.Message}");
        }
    }

    /// <summary>
    /// Shows the download's progress on the contextual action button, waits for the installer and
    /// records the new version after a clean exit. Returns whether the installer finished cleanly;
    /// a download or start failure is thrown to the caller.
    /// </summary>
    private async Task<bool> DownloadAndLaunchSimulatorUpdateAsync(SimulatorUpdateManifest manifest, Window owner, bool confirmFirst)
    {
        // With confirmFirst, any answer but Yes returns false before any download.
        if (confirmFirst && MessageBox.Show(
                owner,
                $"VR X-Ray Simulator {manifest.Version} is available. Download and install it now?",
                "Simulator Update",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question) != MessageBoxResult.Yes)
        {
            return false;
        }

        var installed = false;
        // The progress object is created on the UI thread, so Progress<T> posts each report back
        // to it and the button text can be set directly.
        await RunContextualActionWithFeedbackAsync(ContextualActionKind.InstallSimulatorUpdate, async () =>
        {
            var progress = new Progress<SimulatorUpdateProgressInfo>(info =>
            {
                // Example: status "Downloading" at 41.6 percent shows "Downloading 42%", since the
                // 0 format rounds; an indeterminate report shows the status text alone.
                _contextualActionBusyText = info.IsIndeterminate ? info.StatusText : $"{info.StatusText} {info.ProgressPercent:0}%";
                ContextualActionText.Text = _contextualActionBusyText;
            });

            var result = await _simulatorUpdateService.DownloadAndLaunchInstallerAsync(manifest, progress);
            // A nonzero installer exit is shown as a warning and leaves installed false, so the
            // version is not tracked.
            if (result.ExitCode != 0)
            {
                _logger.Warning(result.WarningMessage);
                MessageBox.Show(owner, result.WarningMessage, "Simulator Update", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            _logger.Info(result.SuccessMessage);
            // Tracking problems are logged but do not turn a clean install into a failure.
            var tracking = _simulatorUpdateService.TrackInstalledVersion(manifest);
            if (!string.IsNullOrEmpty(tracking.WarningMessage))
            {
                _logger.Warning(tracking.WarningMessage);
            }

            // The check that offered this version is now stale; the next check replaces it.
            _pendingSimulatorUpdate = null;
            installed = true;
        });

        return installed;
    }

    /// <summary>
    /// Runs at start and on the update timer, only online and never during a live session, so an
    /// installer never interrupts training.
    /// </summary>
    private async Task CheckForUpdatesAsync()
    {
        // Skipped offline, while the simulator runs, or while an earlier check is still running.
        if (_updateCheckRunning || !NetworkInterface.GetIsNetworkAvailable() || _appLauncher.IsProcessRunning(_config.VrSimPath))
        {
            return;
        }

        _updateCheckRunning = true;
        try
        {
            try
            {
                _pendingLauncherUpdate = await _launcherUpdateService.CheckForUpdateAsync();
                if (_pendingLauncherUpdate.IsUpdateAvailable)
                {
                    await OfferLauncherUpdateAsync(_pendingLauncherUpdate);
                }
            }
            catch (Exception ex)
            {
                _logger.Warning($"Launcher update check failed: {ex.Message}");
            }

            // An accepted launcher update has closed the window, so the simulator check is not
            // started.
            if (_allowClose)
            {
                return;
            }

            try
            {
                SetPendingSimulatorUpdate(await _simulatorUpdateService.CheckForUpdateAsync(), promptUser: true);
            }
            catch (Exception ex)
            {
                _logger.Warning($"Simulator update check failed: {ex.Message}");
            }
        }
        finally
        {
            _updateCheckRunning = false;
        }
    }

    /// <summary>
    /// A reminder holds the offer back until its time; a forced update is offered every time.
    /// After the installer starts the launcher closes, so the installer can replace it.
    /// </summary>
    private async Task OfferLauncherUpdateAsync(LauncherUpdateCheckResult result)
    {
        // The caller offers only when IsUpdateAvailable, so the manifest is expected here. A null
        // deferral compares as false, so with no reminder the offer is shown; with a reminder
        // still in the future only a forced update gets through.
        var manifest = result.Manifest!;
        if (!manifest.Force && _launcherUpdateDeferredUntilUtc > DateTimeOffset.UtcNow)
        {
            return;
        }

        var dialog = new LauncherUpdateDialog(result.InstalledVersionRaw ?? string.Empty, manifest) { Owner = this };
        dialog.ShowDialog();
        if (!dialog.ShouldInstall)
        {
            // Declining stores the dialog's reminder time; a null there lets the offer return at
            // the next check.
            _launcherUpdateDeferredUntilUtc = dialog.DeferredUntilUtc;
            return;
        }

        var progressDialog = new LauncherUpdateProgressDialog(manifest.Version) { Owner = this };
        progressDialog.Show();
        try
        {
            // Download progress goes to the progress dialog, which was shown modeless so this
            // await can continue.
            var launch = await _launcherUpdateService.DownloadAndLaunchInstallerAsync(
                manifest,
                new Progress<LauncherUpdateProgressInfo>(progressDialog.ApplyProgress));
            _logger.Info(launch.SuccessMessage);
            progressDialog.CloseDialog();
            // Set only after the installer started, so a failed download leaves the launcher
            // running with the progress dialog closed.
            _allowClose = true;
            Close();
        }
        catch (Exception ex)
        {
            progressDialog.CloseDialog();
            _logger.Error("Launcher update failed.", ex);
            ShowError($"The launcher update could not be installed.\n\n{ex.Message}");
        }
    }

    /// <summary>
    /// The warning closes by itself once the network is back; a new loss after start warns again.
    /// </summary>
    private void HandleNetworkChange(bool networkAvailable)
    {
        // When OfflineNetworkWarningPolicy.ShouldDismiss accepts the reading with a dialog open,
        // the dialog is closed. Otherwise only a change from online to offline after the startup
        // delay raises a new warning; staying offline does not warn again.
        if (OfflineNetworkWarningPolicy.ShouldDismiss(networkAvailable, _offlineDialog is not null))
        {
            // The field is cleared before Close, so the code after ShowDialog in
            // ShowOfflineWarning sees another value and leaves the field alone.
            var dialog = _offlineDialog!;
            _offlineDialog = null;
            dialog.Close();
        }
        else if (_offlineWarningArmed && _lastNetworkAvailable && !networkAvailable)
        {
            ShowOfflineWarning(connectionLost: true);
        }

        // Stored on every pass so the next one can spot the online-to-offline edge.
        _lastNetworkAvailable = networkAvailable;
    }

    /// <summary>
    /// The dialog answers through DialogResult, so it is shown with ShowDialog; that runs from the
    /// dispatcher queue, so the refresh that noticed the loss finishes and the timers go on inside
    /// the dialog's loop, which is how the warning closes itself.
    /// </summary>
    private void ShowOfflineWarning(bool connectionLost)
    {
        // One warning at a time; a second loss while it is open raises nothing new.
        if (_offlineDialog is not null)
        {
            return;
        }

        _logger.Warning(connectionLost ? "Network connection lost." : "Station is offline after start.");
        var dialog = new OfflineNetworkDialog(connectionLost) { Owner = this };
        // The field is set before the dialog is queued, so refreshes in between neither queue
        // another nor miss the chance to cancel this one.
        _offlineDialog = dialog;
        Dispatcher.InvokeAsync(() =>
        {
            // If the network came back and the field was cleared before this ran, the dialog is
            // never shown.
            if (_offlineDialog != dialog)
            {
                return;
            }

            dialog.ShowDialog();
            // The field is cleared only if it still names this dialog, since HandleNetworkChange
            // may already have cleared it.
            if (_offlineDialog == dialog)
            {
                _offlineDialog = null;
            }
        });
    }

    private async void NetworkButton_OnClick(object sender, RoutedEventArgs e)
    {
        // The button stays disabled until the diagnostics finish, so one press runs one diagnosis.
        NetworkButton.IsEnabled = false;
        try
        {
            var snapshot = await new NetworkDiagnosticsService().RunAsync(_config);
            new NetworkDiagnosticsDialog(snapshot) { Owner = this }.ShowDialog();
        }
        catch (Exception ex)
        {
            _logger.Error("Network diagnostics failed.", ex);
            ShowError($"Network diagnostics could not run.\n\n{ex.Message}");
        }
        finally
        {
            NetworkButton.IsEnabled = true;
        }
    }

    private void GetSupportButton_OnClick(object sender, RoutedEventArgs e) => ShowSupportDialog();

    private void ShowSupportDialog()
    {
        // The snapshot carries the support code of the last resolved state, the one on screen.
        var snapshot = _supportDiagnosticsService.BuildSnapshot(_config, _currentSupportCode, _config.StationId);
        new SupportDialog(snapshot) { Owner = this }.ShowDialog();
    }

    private void ShutdownButton_OnClick(object sender, RoutedEventArgs e)
        => RunPowerAction("Shut down this PC?", "Shut Down", _powerService.Shutdown);

    private void RestartButton_OnClick(object sender, RoutedEventArgs e)
        => RunPowerAction("Restart this PC?", "Restart PC", _powerService.Restart);

    /// <summary>
    /// _allowClose is set first, because Windows asks the launcher to close while it shuts down.
    /// </summary>
    private void RunPowerAction(string question, string title, Action powerAction)
    {
        // Nothing happens unless the user answers Yes.
        if (MessageBox.Show(this, question, title, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
        {
            return;
        }

        try
        {
            _allowClose = true;
            powerAction();
        }
        catch (Exception ex)
        {
            // The power action failed, so the launcher goes back to refusing to close.
            _allowClose = false;
            _logger.Error($"{title} failed.", ex);
            ShowError($"{title} did not work.\n\n{ex.Message}");
        }
    }

    /// <summary>
    /// A PC without an audio device has nothing to control, so the volume controls are hidden.
    /// </summary>
    private void InitializeVolume()
    {
        try
        {
            // The service gets the dispatcher, and whenever it raises Changed the slider and mute
            // icon are synced again.
            _volumeService = new SystemVolumeService(Dispatcher);
            _volumeService.Changed += (_, _) => SyncVolumeControls();
            SyncVolumeControls();
        }
        catch (Exception ex)
        {
            _logger.Warning($"Volume controls unavailable: {ex.Message}");
            // Any failure while creating or first reading the service hides the volume panel.
            VolumePanel.Visibility = Visibility.Collapsed;
        }
    }

    private void SyncVolumeControls()
    {
        if (_volumeService is null)
        {
            return;
        }

        // The flag keeps the slider's own ValueChanged from writing the value straight back.
        _syncingVolume = true;
        // The service's 0 to 1 volume is scaled for the 0 to 100 slider: 0.347 becomes 35.
        VolumeSlider.Value = Math.Round(_volumeService.MasterVolume * 100);
        _syncingVolume = false;
        MuteButton.Content = _volumeService.IsMuted ? "🔇" : "🔊";
    }

    private void VolumeSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (_syncingVolume || _volumeService is null)
        {
            return;
        }

        // Reverse of the sync scaling: a slider value of 35 sets 0.35.
        _volumeService.MasterVolume = (float)(e.NewValue / 100);
    }

    private void MuteButton_OnClick(object sender, RoutedEventArgs e)
    {
        _volumeService?.ToggleMute();
        // Resync after the toggle so the icon follows the new mute state.
        SyncVolumeControls();
    }

    /// <summary>
    /// Errors are logged and rethrown so the wizard can report them; a full refresh follows only a
    /// successful action.
    /// </summary>
    private async Task HandleKioskSetupActionAsync(KioskSetupActionKind actionKind, Window owner)
    {
        try
        {
            switch (actionKind)
            {
                case KioskSetupActionKind.InstallSimulator:
                    await InstallSimulatorFromSetupAsync(owner);
                    break;

                case KioskSetupActionKind.BrowseSimulatorPath:
                    BrowseForConfiguredExecutable(
                        owner,
                        "VR X-Ray Simulator",
                        "VR X-Ray Simulator.exe",
                        path =>
                        {
                            // The path is saved as a runtime override and set on the live config,
                            // so the next refresh checks the new file without a restart.
                            _configService.UpdateRuntimeOverrides(local => local.VrSimPath = path);
                            _config.VrSimPath = path;
                            _logger.Info($"Simulator path updated from kiosk setup: '{path}'.");
                        });
                    break;

                case KioskSetupActionKind.OpenMetaLinkSetup:
                    OpenMetaLinkSetup(owner);
                    break;

                case KioskSetupActionKind.BrowseMetaLinkPath:
                    BrowseForConfiguredExecutable(
                        owner,
                        "Meta Link",
                        "client.exe",
                        path =>
                        {
                            _configService.UpdateRuntimeOverrides(local => local.MetaLinkPath = path);
                            _config.MetaLinkPath = path;
                            _logger.Info($"Meta Link path updated from kiosk setup: '{path}'.");
                        });
                    break;
            }
        }
        catch (Exception ex)
        {
            _logger.Error($"Kiosk setup action '{actionKind}' failed.", ex);
            throw;
        }

        UpdateWorkflowState(refreshExpensiveChecks: true);
    }

    /// <summary>
    /// Checks run in order: downloads configured, network up, manifest loaded, simulator closed.
    /// Each failed check shows why and stops.
    /// </summary>
    private async Task InstallSimulatorFromSetupAsync(Window owner)
    {
        if (!_simulatorUpdateService.IsEnabled)
        {
            MessageBox.Show(
                owner,
                "Simulator installer download is not configured for this launcher.",
                "Install Simulator",
                MessageBoxButton.OK,
                MessageBoxImage.Information);

            return;
        }

        if (!NetworkInterface.GetIsNetworkAvailable())
        {
            MessageBox.Show(
                owner,
                "Connect this PC to the network before downloading the simulator installer.",
                "Install Simulator",
                MessageBoxButton.OK,
                MessageBoxImage.Information);

            return;
        }

        try
        {
            // A manifest from an earlier check is reused; only without one is a new check run.
            var checkResult = _pendingSimulatorUpdate?.Manifest is not null
                ? _pendingSimulatorUpdate
                : await _simulatorUpdateService.CheckForUpdateAsync();

            if (checkResult.Manifest is null)
            {
                MessageBox.Show(
                    owner,
                    "The simulator installer manifest could not be loaded. Use Get Support if this continues.",
                    "Install Simulator",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);

                return;
            }

            // Stored without prompting, since the user is already installing.
            SetPendingSimulatorUpdate(checkResult, false);

            if (_appLauncher.IsProcessRunning(_config.VrSimPath))
            {
                MessageBox.Show(
                    owner,
                    "Close VR X-Ray Simulator before running the installer.",
                    "Install Simulator",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);

                return;
            }

            // No second confirmation: pressing Install in the wizard was the request. False means
            // the installer did not finish cleanly, and its warning was already shown.
            var accepted = await DownloadAndLaunchSimulatorUpdateAsync(checkResult.Manifest, owner, false);
            if (!accepted)
            {
                return;
            }

            // The installer's success does not prove the configured path is right, so the file is
            // checked before reporting.
            if (File.Exists(_config.VrSimPath))
            {
                MessageBox.Show(
                    owner,
                    "The simulator installer finished and the configured simulator path was found.",
                    "Simulator Installed",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show(
                    owner,
                    "The simulator installer finished, but the launcher still cannot find the simulator at the configured path. Use Browse on the VR X-Ray Simulator row to select the installed executable.",
                    "Simulator Path Needed",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
        }
        catch (Exception ex)
        {
            _logger.Error("Simulator setup install action failed.", ex);
            MessageBox.Show(
                owner,
                $"The simulator installer could not be started.{Environment.NewLine}{Environment.NewLine}{ex.Message}",
                "Install Simulator",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
        }
    }

    private void OpenMetaLinkSetup(Window owner)
    {
        try
        {
            // Opening MetaLinkSetupUrl goes through the launcher service; any failure is logged
            // and shown as a warning.
            _appLauncher.OpenUrl(_config.MetaLinkSetupUrl);
            MessageBox.Show(
                owner,
                "Install Meta Horizon Link from Meta, then return here. The setup check will refresh when this dialog regains focus or when you press another setup action.",
                "Meta Horizon Link",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to open Meta Link setup URL.", ex);
            MessageBox.Show(
                owner,
                $"Meta Horizon Link setup could not be opened.{Environment.NewLine}{Environment.NewLine}{ex.Message}",
                "Meta Horizon Link",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
        }
    }

    private void BrowseForConfiguredExecutable(Window owner, string displayName, string suggestedFileName, Action<string> applyPath)
    {
        // CheckFileExists keeps the dialog from accepting a path that does not exist.
        var dialog = new OpenFileDialog
        {
            Title = $"Select {displayName}",
            Filter = "Executable files (*.exe)|*.exe|All files (*.*)|*.*",
            FileName = suggestedFileName,
            CheckFileExists = true,
            Multiselect = false
        };

        var result = dialog.ShowDialog(owner);
        if (result != true)
        {
            return;
        }

        var selectedPath = dialog.FileName;
        var extension = Path.GetExtension(selectedPath);
        // The filter also offers All files, so the extension is checked again here.
        if (!string.Equals(extension, ".exe", StringComparison.OrdinalIgnoreCase))
        {
            MessageBox.Show(
                owner,
                $"{displayName} must point to an .exe file.",
                displayName,
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
            return;
        }

        var selectedFileName = Path.GetFileName(selectedPath);
        // A differently named .exe is allowed after confirmation; for example sim.exe where the
        // suggested name was expected asks first.
        if (!string.Equals(selectedFileName, suggestedFileName, StringComparison.OrdinalIgnoreCase))
        {
            var continueAnyway = MessageBox.Show(
                owner,
                $"You selected '{selectedFileName}'. Expected '{suggestedFileName}'. Save this path anyway?",
                displayName,
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            if (continueAnyway != MessageBoxResult.Yes)
            {
                return;
            }
        }

        // applyPath saves the new path; the caller refreshes after this returns.
        applyPath(selectedPath);
        MessageBox.Show(
            owner,
            $"{displayName} path was saved. The setup checks will refresh now.",
            displayName,
            MessageBoxButton.OK,
            MessageBoxImage.Information);
    }
    private KioskShellStatus? TryGetKioskShellStatus(out string? error)
    {
        error = null;

        try
        {
            // The status is read for the executable path GetLauncherExecutablePath resolves.
            return _kioskShellService.GetStatus(GetLauncherExecutablePath());
        }
        catch (Exception ex)
        {
            error = ex.Message;
            _logger.Warning($"Could not read kiosk shell status: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Cancel or a wrong PIN returns false; a wrong PIN shows one error and is not asked again.
    /// </summary>
    private bool ConfirmAdminPinForShellAction()
    {
        var pinDialog = new PinDialog
        {
            Owner = this
        };

        var result = pinDialog.ShowDialog();
        if (result != true)
        {
            return false;
        }

        if (!_pinAuthService.VerifyPin(pinDialog.Pin, _config.AdminPinHash))
        {
            ShowError("Incorrect PIN.");
            return false;
        }

        return true;
    }

    private void EnableKioskShell(string actionSource)
    {
        try
        {
            var result = _kioskShellService.SetLauncherShell(GetLauncherExecutablePath(), actionSource);
            // The setup state is marked only after the shell was set, since a throw skips it.
            _kioskSetupStateService.MarkKioskEnabled();
            _logger.Info($"Kiosk shell enabled. Previous='{result.PreviousValue}', New='{result.NewValue}'.");

            MessageBox.Show(
                this,
                "Kiosk mode is enabled for this Windows account. Sign out and sign back in to test the kiosk shell.",
                "Kiosk Mode Enabled",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to enable kiosk shell.", ex);
            ShowError($"Kiosk mode could not be enabled.\n\n{ex.Message}");
        }
    }

    private void RestoreExplorerShell()
    {
        var confirm = MessageBox.Show(
            this,
            "Remove kiosk mode and restore Windows Explorer for this Windows account?",
            "Remove Kiosk Mode",
            MessageBoxButton.YesNo,
            MessageBoxImage.Question);

        if (confirm != MessageBoxResult.Yes)
        {
            return;
        }

        try
        {
            var result = _kioskShellService.RestoreExplorerShell("Admin");
            _kioskSetupStateService.MarkExplorerRestored();
            _logger.Info($"Explorer shell restored. Previous='{result.PreviousValue}', New='{result.NewValue}'.");

            // After restoring Explorer, Explorer is started and the launcher closes in the same
            // step.
            OpenWindowsForCurrentSession();
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to restore Explorer shell.", ex);
            ShowError($"Explorer could not be restored.\n\n{ex.Message}");
        }
    }

    private void OpenWindowsForCurrentSession()
    {
        try
        {
            _logger.Info("Launching Explorer for current session.");
            // _allowClose is set only after Explorer started, so a failed start leaves the
            // launcher open as the shell.
            _appLauncher.StartProcess("explorer.exe");
            _allowClose = true;
            Close();
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to launch Explorer.", ex);
            ShowError($"Explorer could not be started.\n\n{ex.Message}");
        }
    }

    private static string GetLauncherExecutablePath()
    {
        // A ZalroZa.exe next to the app wins over the process path, so the shell entry names the
        // launcher rather than a host process. If it is missing, ProcessPath, then MainModule,
        // then the nonexistent fallback are tried in turn.
        var fallbackPath = Path.Combine(AppContext.BaseDirectory, "ZalroZa.exe");
        if (File.Exists(fallbackPath))
        {
            return fallbackPath;
        }

        return Environment.ProcessPath
            ?? Process.GetCurrentProcess().MainModule?.FileName
            ?? fallbackPath;
    }
    /// <summary>
    /// Reports the error itself and returns whether the process started.
    /// </summary>
    private async Task<bool> LaunchExecutableAsync(string path, string displayName, ProcessWindowStyle windowStyle = ProcessWindowStyle.Normal, bool ensureMinimized = false)
    {
        try
        {
            // StartProcess runs off the UI thread; the returned process gives the id that
            // EnsureMinimizedAsync needs.
            var process = await Task.Run(() => _appLauncher.StartProcess(path, windowStyle));
            // PathsMatch compares full paths case-insensitively, so C:\Apps\x.exe and
            // c:\apps\.\X.EXE count as the same.
            if (PathsMatch(path, _config.MetaLinkPath))
            {
                _metaLaunchedThisSession = true;
            }
            else if (PathsMatch(path, _config.VrSimPath))
            {
                ClearRestartRequirement();
            }

            if (ensureMinimized)
            {
                // Up to four seconds are allowed for the new window to be minimized.
                await _appLauncher.EnsureMinimizedAsync(process.Id, TimeSpan.FromSeconds(4));
            }

            return true;
        }
        catch (FileNotFoundException ex)
        {
            // A missing file gets its own message with the expected path.
            _logger.Error($"{displayName} executable was missing.", ex);
            ShowError($"{displayName} was not found.\n\nExpected path:\n{path}");
        }
        catch (Exception ex)
        {
            _logger.Error($"Failed to launch {displayName}.", ex);
            ShowError($"Could not launch {displayName}.\n\n{ex.Message}");
        }

        // Reached only after an error was logged and shown.
        return false;
    }

    private async Task RunContextualActionWithFeedbackAsync(ContextualActionKind action, Func<Task> operation)
    {
        // Busy look first; the Render-priority yield lets it be drawn before the operation starts.
        SetContextualActionBusyState(action);

        try
        {
            await Dispatcher.Yield(DispatcherPriority.Render);
            await operation();
        }
        finally
        {
            // Cleared and refreshed even on failure, so the button returns to the state's action;
            // the changed fingerprint makes the refresh repaint it.
            ClearContextualActionBusyState();
            UpdateWorkflowState(refreshExpensiveChecks: false);
        }
    }

    private void SetContextualActionBusyState(ContextualActionKind action)
    {
        // Actions without a busy look keep the normal button; the caller's finally still clears
        // and refreshes.
        if (!ContextualActionFeedback.CanShowBusyState(action))
        {
            return;
        }

        _contextualActionInProgress = true;
        _contextualActionBusyText = ContextualActionFeedback.GetBusyLabel(action);
        ContextualActionButton.IsEnabled = false;
        ContextualActionText.Text = _contextualActionBusyText;
        ContextualActionIconText.Text = "⏳";
    }

    private void ClearContextualActionBusyState()
    {
        _contextualActionInProgress = false;
        _contextualActionBusyText = string.Empty;
    }

    private static bool PathsMatch(string left, string right)
    {
        // GetFullPath resolves relative parts such as ".." before the comparison.
        return string.Equals(
            Path.GetFullPath(left),
            Path.GetFullPath(right),
            StringComparison.OrdinalIgnoreCase);
    }

    private static void SetBadge(Border badge, TextBlock textBlock, string text, Brush background, Brush foreground)
    {
        badge.Background = background;
        badge.BorderBrush = foreground;
        textBlock.Text = text;
        textBlock.Foreground = foreground;
    }

    private static void SetChecklistMarker(Border marker, TextBlock textBlock, string glyph, Brush background, Brush foreground)
    {
        marker.Background = background;
        marker.BorderBrush = foreground;
        textBlock.Text = glyph;
        textBlock.Foreground = foreground;
    }

    private void SetSystemState(string text, string dotHex)
    {
        SystemStatusText.Text = text;
        SystemStatusDot.Fill = CreateBrush(dotHex);
    }

    private static SolidColorBrush CreateBrush(string hex)
    {
        // Frozen brushes are read-only and can be shared across threads, so each static brush is
        // built once.
        var brush = (SolidColorBrush)new BrushConverter().ConvertFromString(hex)!;
        brush.Freeze();
        return brush;
    }

    private static void ShowError(string message)
    {
        // Static and without an owner window, so any handler can call it.
        MessageBox.Show(
            message,
            "AlnoTro Launcher",
            MessageBoxButton.OK,
            MessageBoxImage.Error);
    }
    /// <summary>
    /// Badge and indicator brushes, frozen once and shared by every refresh.
    /// </summary>
    private static readonly SolidColorBrush SuccessBadgeBackground = CreateBrush("#E8F5EC");
    private static readonly SolidColorBrush SuccessBadgeForeground = CreateBrush("#1F5D38");
    private static readonly SolidColorBrush WarningBadgeBackground = CreateBrush("#FFF1DE");
    private static readonly SolidColorBrush WarningBadgeForeground = CreateBrush("#8A4B00");
    private static readonly SolidColorBrush InfoBadgeBackground = CreateBrush("#E7EEF8");
    private static readonly SolidColorBrush InfoBadgeForeground = CreateBrush("#183054");
    private static readonly SolidColorBrush ErrorBadgeBackground = CreateBrush("#FBE9E8");
    private static readonly SolidColorBrush ErrorBadgeForeground = CreateBrush("#8B1E1E");
    private static readonly SolidColorBrush WifiOnlineBrush = CreateBrush("#3BAE53");
    private static readonly SolidColorBrush WifiOfflineBrush = CreateBrush("#D9A44A");
    private static readonly SolidColorBrush BatteryHealthyBrush = CreateBrush("#3BAE53");
    private static readonly SolidColorBrush BatteryWarningBrush = CreateBrush("#D9A44A");
    private static readonly SolidColorBrush BatteryCriticalBrush = CreateBrush("#D94A4A");
    private static readonly SolidColorBrush BatteryChargingBrush = CreateBrush("#30476C");
    private static readonly SolidColorBrush ChipRunningBrush = CreateBrush("#3BAE53");
    private static readonly SolidColorBrush ChipStoppedBrush = CreateBrush("#D94A4A");
    /// <summary>
    /// Pace of the background update timer.
    /// </summary>
    private static readonly TimeSpan LauncherUpdateBackgroundCheckInterval = TimeSpan.FromMinutes(10);
    /// <summary>
    /// How long the startup offline warning waits, giving the station time to connect.
    /// </summary>
    private static readonly TimeSpan StartupOfflineWarningDelay = TimeSpan.FromSeconds(30);
}
