/*
 * Shows the installed and available launcher versions, lets the user install now or put the update
 * off for a chosen span, and reports the choice through ShouldInstall and DeferredUntilUtc once a
 * button sets DialogResult. The manifest's Force flag changes the wording, hides the reminder
 * controls and makes OnClosing refuse any close that is not an install. When the manifest notes
 * are an absolute http or https URL, the notes text is replaced by a prompt and a button that
 * opens that URL through the shell. If an unforced dialog is closed without a button,
 * ShouldInstall stays false and DeferredUntilUtc stays null.
 */
using System;
using System.Diagnostics;
using System.Windows;
using ZalroZa.Services;

namespace ZalroZa.Views;

public partial class LauncherUpdateDialog : Window
{
    /// <summary>
    /// Set only when the notes parse as a web URL; while it is null the changelog button stays
    /// hidden and its handler returns without doing anything.
    /// </summary>
    private readonly string? _releaseNotesUrl;
    private readonly bool _isForced;

    /// <summary>
    /// The fixed menu of reminder delays we offer the user.
    /// </summary>
    private sealed record ReminderChoice(string Label, TimeSpan Delay)
    {
        /// <summary>
        /// Builds a new array on each call; index 2 ("1 month", counted as a flat 30 days) is the
        /// default that both the constructor and the remind handler select.
        /// </summary>
        public static ReminderChoice[] CreateDefaults() => new[]
        {
            new ReminderChoice("Tomorrow", TimeSpan.FromDays(1)),
            new ReminderChoice("1 week", TimeSpan.FromDays(7)),
            new ReminderChoice("1 month", TimeSpan.FromDays(30)),
            new ReminderChoice("3 months", TimeSpan.FromDays(90)),
        };

        /// <summary>
        /// The combo box shows items through ToString, so each entry appears as its plain label.
        /// </summary>
        public override string ToString() => Label;
    }

    public LauncherUpdateDialog(string installedVersion, LauncherUpdateManifest manifest)
    {
        InitializeComponent();

        _isForced = manifest.Force;
        TitleText.Text = _isForced ? "Launcher Update Required" : "Launcher Update Available";
        IntroText.Text = _isForced
            ? "A required AlnoTro Launcher update is ready. Install it now to keep this kiosk on the current release."
            : "A new AlnoTro Launcher release is ready. Install it now or be reminded later.";
        CurrentVersionValue.Text = string.IsNullOrWhiteSpace(installedVersion) ? "Unknown" : installedVersion;
        AvailableVersionValue.Text = manifest.Version;
        NotesValue.Text = string.IsNullOrWhiteSpace(manifest.Notes) ? "No release notes provided." : manifest.Notes;

        // The whole Notes string has to parse as one absolute http or https URL; text with a URL
        // inside it, or any other scheme, stays as plain notes.
        if (TryGetWebUrl(manifest.Notes, out var releaseNotesUrl))
        {
            _releaseNotesUrl = releaseNotesUrl;
            NotesValue.Text = "Open the changelog in your browser to review the update details.";
            OpenReleaseNotesButton.Visibility = Visibility.Visible;
            ReleaseNotesLinkText.Text = releaseNotesUrl;
            ReleaseNotesLinkText.Visibility = Visibility.Visible;
        }

        // With both reminder controls collapsed, Update Now is the only button left that can close
        // a forced dialog, and OnClosing blocks every other kind of close.
        if (_isForced)
        {
            ReminderPanel.Visibility = Visibility.Collapsed;
            RemindLaterButton.Visibility = Visibility.Collapsed;
        }
        else
        {
            ReminderChoiceComboBox.ItemsSource = ReminderChoice.CreateDefaults();
            ReminderChoiceComboBox.SelectedIndex = 2; // 1 month
            // The handler is attached after the default selection is set, so the button label for
            // that default is set by the explicit call below.
            ReminderChoiceComboBox.SelectionChanged += ReminderChoiceComboBox_OnSelectionChanged;
            UpdateReminderButtonText();
        }
    }

    public bool ShouldInstall { get; private set; }

    /// <summary>
    /// Set when the user chose "Remind Me Later". The timestamp is the absolute
    /// time the reminder should resurface, computed from the moment the user
    /// clicked the button. Null means no decline occurred.
    /// </summary>
    public DateTimeOffset? DeferredUntilUtc { get; private set; }

    private void UpdateNowButton_OnClick(object sender, RoutedEventArgs e)
    {
        ShouldInstall = true;
        DialogResult = true;
    }

    private void RemindLaterButton_OnClick(object sender, RoutedEventArgs e)
    {
        // SelectedItem can be null if the selection was cleared; falling back to index 2 means a
        // deferral always has a delay.
        var choice = ReminderChoiceComboBox.SelectedItem as ReminderChoice;
        if (choice is null)
        {
            ReminderChoiceComboBox.SelectedIndex = 2;
            choice = (ReminderChoice)ReminderChoiceComboBox.SelectedItem;
        }

        // The deferral is absolute, counted from the click: "1 week" clicked at 10:00 UTC gives
        // 10:00 UTC seven days later. Both buttons set DialogResult to true, so callers must tell
        // them apart by these properties.
        DeferredUntilUtc = DateTimeOffset.UtcNow.Add(choice.Delay);
        DialogResult = true;
    }

    private void ReminderChoiceComboBox_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        UpdateReminderButtonText();
    }

    private void UpdateReminderButtonText()
    {
        // With nothing selected the button falls back to the generic label.
        if (ReminderChoiceComboBox.SelectedItem is not ReminderChoice choice)
        {
            RemindLaterButton.Content = "Remind Me Later";
            return;
        }

        // "tomorrow" is more natural English than "1 day".
        RemindLaterButton.Content = choice.Label.Equals("Tomorrow", StringComparison.OrdinalIgnoreCase)
            ? "Remind tomorrow"
            : $"Remind in {choice.Label}";
    }

    private void OpenReleaseNotesButton_OnClick(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(_releaseNotesUrl))
        {
            return;
        }

        try
        {
            // UseShellExecute makes the shell open the URL with its registered handler rather than
            // trying to run it as a program.
            Process.Start(new ProcessStartInfo(_releaseNotesUrl) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            // A failure is reported, but the dialog stays open so the user can still choose
            // install or remind.
            MessageBox.Show(
                this,
                $"The changelog could not be opened.{Environment.NewLine}{Environment.NewLine}{ex.Message}",
                "Open Changelog",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
        }
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        // Setting DialogResult also goes through Closing, so in a forced dialog only
        // UpdateNowButton_OnClick, which sets ShouldInstall first, can close the window; the
        // title-bar close is cancelled.
        if (_isForced && !ShouldInstall)
        {
            e.Cancel = true;
            return;
        }

        base.OnClosing(e);
    }

    /// <summary>
    /// Returns true only for absolute URIs with an http or https scheme; empty text, relative paths
    /// and other schemes all give false with url left null.
    /// </summary>
    private static bool TryGetWebUrl(string? value, out string? url)
    {
        url = null;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        if (!Uri.TryCreate(value, UriKind.Absolute, out var uri))
        {
            return false;
        }

        if (!string.Equals(uri.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase)
            && !string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // The URL is taken from the parsed Uri, so it is the canonical form and not always the
        // exact input text.
        url = uri.ToString();
        return true;
    }
}
