/*
 * Shows a network diagnostics snapshot as a title, a summary and a list of checks, and offers to
 * copy its text to the clipboard or to open the Windows Wi-Fi picker. Each action changes its
 * button label and shows a status line through ShowFeedbackAsync. After 2.5 seconds that method
 * hides the status and restores both button labels, and a newer action cancels the older pending
 * reset so only the latest message times out. Close sets DialogResult to true.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using ZalroZa.Services;

namespace ZalroZa.Views;

public partial class NetworkDiagnosticsDialog : Window
{
    private const string DefaultCopyButtonLabel = "Copy Results";
    private const string DefaultWifiButtonLabel = "Open Wi-Fi Settings";

    private readonly NetworkDiagnosticsSnapshot _snapshot;
    /// <summary>
    /// Replaced on every ShowFeedbackAsync call; cancelling the previous source is what stops an
    /// older delay from clearing a newer message.
    /// </summary>
    private CancellationTokenSource? _feedbackResetCts;

    public NetworkDiagnosticsDialog(NetworkDiagnosticsSnapshot snapshot)
    {
        InitializeComponent();
        _snapshot = snapshot;
        SummaryTitleText.Text = snapshot.SummaryTitle;
        SummaryText.Text = snapshot.SummaryText;
        ChecksItemsControl.ItemsSource = snapshot.Items;
    }

    private async void CopyResultsButton_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // Clipboard access can throw, for example when another process holds the clipboard,
            // which leads to the catch block below.
            Clipboard.SetText(_snapshot.ToClipboardText());
            CopyResultsButton.Content = "Copied";
            await ShowFeedbackAsync("Copied to clipboard.");
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                this,
                $"Could not copy network results.\n\n{ex.Message}",
                "Copy Failed",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
            // On failure the label is reset at once, since there is no "Copied" text for the timer
            // to clear.
            CopyResultsButton.Content = DefaultCopyButtonLabel;
            await ShowFeedbackAsync("Could not copy results.", isSuccess: false);
        }
    }

    private async void OpenWifiSettingsButton_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // "Opening..." stays on the button until the feedback reset puts the default label
            // back.
            OpenWifiSettingsButton.Content = "Opening...";
            // "ms-availablenetworks:" is a Windows URI that opens the available-networks list; it
            // only resolves through shell execution.
            Process.Start(new ProcessStartInfo("ms-availablenetworks:")
            {
                UseShellExecute = true,
            });
            await ShowFeedbackAsync("Opened Wi-Fi settings.");
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                this,
                $"Could not open the Wi-Fi picker.\n\n{ex.Message}",
                "Wi-Fi Settings Error",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
            OpenWifiSettingsButton.Content = DefaultWifiButtonLabel;
            await ShowFeedbackAsync("Could not open Wi-Fi settings.", isSuccess: false);
        }
    }

    private void CloseButton_OnClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }

    /// <summary>
    /// Shows a brief confirmation without modal blocking, so the kiosk operator
    /// can keep reading the window after clicking Copy. Rapid re-clicks cancel
    /// the in-flight reset instead of letting two timers fight over the label.
    /// </summary>
    private async Task ShowFeedbackAsync(string message, bool isSuccess = true)
    {
        _feedbackResetCts?.Cancel();
        _feedbackResetCts = new CancellationTokenSource();
        var cancellationToken = _feedbackResetCts.Token;

        CopyStatusText.Text = message;
        CopyStatusText.Foreground = isSuccess ? Brushes.ForestGreen : Brushes.Firebrick;
        CopyStatusText.Visibility = Visibility.Visible;

        try
        {
            // Example: copy at t=0, then a Wi-Fi click at t=1 cancels the first delay, so the
            // reset happens at t=3.5 and not at t=2.5.
            await Task.Delay(TimeSpan.FromSeconds(2.5), cancellationToken);
        }
        catch (TaskCanceledException)
        {
            return;
        }

        // A second check in case cancellation arrives just as the delay finishes, so a stale reset
        // never overwrites newer feedback.
        if (cancellationToken.IsCancellationRequested)
        {
            return;
        }

        // Both buttons and the status line go back to their defaults whichever action started the
        // feedback, ready for the next click.
        CopyStatusText.Visibility = Visibility.Collapsed;
        CopyStatusText.Text = "Copied to clipboard.";
        CopyStatusText.Foreground = Brushes.ForestGreen;
        CopyResultsButton.Content = DefaultCopyButtonLabel;
        OpenWifiSettingsButton.Content = DefaultWifiButtonLabel;
    }
}
