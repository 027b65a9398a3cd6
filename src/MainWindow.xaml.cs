using System;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using ZalroZa.Models;
using ZalroZa.Services;
using ZalroZa.Views;

namespace ZalroZa;

public partial class MainWindow : Window
{
    /// <summary>
    /// Runs one setup action chosen in the kiosk setup window. A failure is logged with its action
    /// kind and rethrown, so the caller decides how to show it; on failure the workflow refresh
    /// below is skipped.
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
                            // The persisted override is written before the in-memory config, so
                            // the checks refreshed afterwards read the new path straight away
                            // without a reload.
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

        // Expensive checks are refreshed here because a new path or a finished installer changes
        // what those checks would find.
        UpdateWorkflowState(refreshExpensiveChecks: true);
    }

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
            // A pending update that already carries a manifest is reused, so the manifest is not
            // fetched a second time. Without one, a fresh check runs.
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

            // The result is stored as the pending update before the running-process check, so a
            // retry after the user closes the simulator reuses this manifest.
            SetPendingSimulatorUpdate(checkResult, false);

            // The installer is blocked while the simulator runs from the configured path.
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

            // A false result ends the flow silently; any messages for that case come from the
            // download step.
            var accepted = await DownloadAndLaunchSimulatorUpdateAsync(checkResult.Manifest, owner, false);
            if (!accepted)
            {
                return;
            }

            // After install, success is judged only by whether the configured path exists. An
            // installer that puts the executable elsewhere is resolved through Browse.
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
            _appLauncher.OpenUrl(_config.MetaLinkSetupUrl);
            // Opening the URL comes first. If the browser cannot be started, the catch below shows
            // the error instead of the return-here instructions.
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

    /// <summary>
    /// Lets the user pick an executable and hands the chosen path to applyPath. Nothing is saved on
    /// cancel, on a non-.exe file, or when the user declines a file name that differs from
    /// suggestedFileName.
    /// </summary>
    private void BrowseForConfiguredExecutable(Window owner, string displayName, string suggestedFileName, Action<string> applyPath)
    {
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
        // The filter includes "All files", so the extension is checked again here. The comparison
        // ignores case, so ".EXE" is accepted.
        var extension = Path.GetExtension(selectedPath);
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
        // A file name that differs from the expected one is only a warning, because installs may
        // rename the executable.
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

        applyPath(selectedPath);
        MessageBox.Show(
            owner,
            $"{displayName} path was saved. The setup checks will refresh now.",
            displayName,
            MessageBoxButton.OK,
            MessageBoxImage.Information);
    }
    /// <summary>
    /// Returns null and sets error when the status read throws, so callers can show the message
    /// without handling exceptions themselves.
    /// </summary>
    private KioskShellStatus? TryGetKioskShellStatus(out string? error)
    {
        error = null;

        try
        {
            return _kioskShellService.GetStatus(GetLauncherExecutablePath());
        }
        catch (Exception ex)
        {
            error = ex.Message;
            _logger.Warning($"Could not read kiosk shell status: {ex.Message}");
            return null;
        }
    }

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

        // The PIN is checked against the stored hash. A cancelled dialog returns false without an
        // error message, while a wrong PIN shows one.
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
            // The setup state is marked enabled only after the shell change succeeds; if the
            // change throws, that state stays as it was.
            var result = _kioskShellService.SetLauncherShell(GetLauncherExecutablePath(), actionSource);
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
            // The shell is restored before Explorer is launched, and the setup state is marked
            // only after the restore succeeds.
            var result = _kioskShellService.RestoreExplorerShell("Admin");
            _kioskSetupStateService.MarkExplorerRestored();
            _logger.Info($"Explorer shell restored. Previous='{result.PreviousValue}', New='{result.NewValue}'.");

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
            _appLauncher.StartProcess("explorer.exe");
            // _allowClose must be set before Close(), so the window's close handling lets it
            // close. The window closes only when Explorer started without throwing.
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
        if (System.IO.File.Exists(fallbackPath))
        {
            return fallbackPath;
        }

        return Environment.ProcessPath
            ?? System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName
            ?? fallbackPath;
    }
    private async Task LaunchExecutableAsync(string path, string displayName, ProcessWindowStyle windowStyle = ProcessWindowStyle.Normal, bool ensureMinimized = false)
    {
        try
        {
            // StartProcess runs on a worker thread so a slow start does not freeze the UI.
            var process = await Task.Run(() => _appLauncher.StartProcess(path, windowStyle));
            // Launching Meta Link records it for this session; launching the simulator clears the
            // restart requirement. Meta Link is matched first, so if both configured paths are the
            // same only the first branch runs.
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
                // Minimizing waits up to 4 seconds for the new process's window.
                await _appLauncher.EnsureMinimizedAsync(process.Id, TimeSpan.FromSeconds(4));
            }
        }
        catch (FileNotFoundException ex)
        {
            _logger.Error($"{displayName} executable was missing.", ex);
            ShowError($"{displayName} was not found.\n\nExpected path:\n{path}");
        }
        catch (Exception ex)
        {
            _logger.Error($"Failed to launch {displayName}.", ex);
            ShowError($"Could not launch {displayName}.\n\n{ex.Message}");
        }
    }

    /// <summary>
    /// The busy state is cleared and a light workflow refresh runs even when the operation throws;
    /// the exception still reaches the caller.
    /// </summary>
    private async Task RunContextualActionWithFeedbackAsync(ContextualActionKind action, Func<Task> operation)
    {
        SetContextualActionBusyState(action);

        try
        {
            // Yielding at Render priority lets the busy label and the disabled button draw before
            // the operation starts.
            await Dispatcher.Yield(DispatcherPriority.Render);
            await operation();
        }
        finally
        {
            ClearContextualActionBusyState();
            UpdateWorkflowState(refreshExpensiveChecks: false);
        }
    }

    private void SetContextualActionBusyState(ContextualActionKind action)
    {
        // Actions without busy support leave the button unchanged and the in-progress flag unset.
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

    /// <summary>
    /// Only the flags are reset. The button's text and enabled state are left for the
    /// UpdateWorkflowState call that follows.
    /// </summary>
    private void ClearContextualActionBusyState()
    {
        _contextualActionInProgress = false;
        _contextualActionBusyText = string.Empty;
    }

    /// <summary>
    /// Both paths are made full before comparing, so relative and absolute forms of one file match.
    /// Case is ignored, as on Windows file systems. GetFullPath throws on a null or empty path.
    /// </summary>
    private static bool PathsMatch(string left, string right)
    {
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
        var brush = CreateBrush(dotHex);
        SystemStatusDot.Fill = brush;
    }

    private static SolidColorBrush CreateBrush(string hex)
    {
        // Freezing makes the brush read-only and usable from any thread. This is what allows these
        // brushes to be shared as static fields.
        var brush = (SolidColorBrush)new BrushConverter().ConvertFromString(hex)!;
        brush.Freeze();
        return brush;
    }

    private static void ShowError(string message)
    {
        // Shown without an owner window, so the box is not tied to this window.
        MessageBox.Show(
            message,
            "AlnoTro Launcher",
            MessageBoxButton.OK,
            MessageBoxImage.Error);
    }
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
    private static readonly TimeSpan LauncherUpdateBackgroundCheckInterval = TimeSpan.FromMinutes(10);
    private static readonly TimeSpan StartupOfflineWarningDelay = TimeSpan.FromSeconds(30);
}
