/*
 * Shows a checklist built from a readiness evaluation that the caller supplies, and lets the user
 * run fix actions per check or confirm enabling kiosk mode. The dialog only reports: fix actions
 * go to the injected async handler with this window passed along, and enabling only sets
 * ShouldEnableKiosk and closes with DialogResult true for the caller to act on. Readiness is
 * evaluated again and every row rebuilt at construction, on each activation, and before and after
 * each action. While an action runs, _actionInProgress keeps all buttons disabled.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZalroZa.Models;

namespace ZalroZa.Views;

public partial class KioskSetupDialog : Window
{
    /// <summary>
    /// Invoked synchronously on the UI thread at every refresh, including each activation, so its
    /// cost is paid whenever the window regains focus.
    /// </summary>
    private readonly Func<KioskSetupReadiness> _evaluateReadiness;
    /// <summary>
    /// Receives the chosen action kind and this dialog. Any exception it throws is shown in a
    /// message box instead of propagating out of the async void click handler.
    /// </summary>
    private readonly Func<KioskSetupActionKind, Window, Task> _handleActionAsync;
    private KioskSetupReadiness _readiness;
    /// <summary>
    /// True while a fix action is awaited. Rows and the enable button are rebuilt disabled during
    /// that time, and the flag also rejects a second click that arrives before that rebuild.
    /// </summary>
    private bool _actionInProgress;

    public KioskSetupDialog(
        Func<KioskSetupReadiness> evaluateReadiness,
        Func<KioskSetupActionKind, Window, Task> handleActionAsync)
    {
        InitializeComponent();
        _evaluateReadiness = evaluateReadiness;
        _handleActionAsync = handleActionAsync;
        _readiness = _evaluateReadiness();

        // Evaluating again on Activated picks up changes made while focus was elsewhere, such as
        // in a window opened by a fix action.
        Activated += (_, _) => RefreshReadiness();

        RefreshReadiness();
    }

    public bool ShouldEnableKiosk { get; private set; }

    private void RefreshReadiness()
    {
        _readiness = _evaluateReadiness();
        // Rows are recreated rather than updated, so each refresh builds every action button with
        // the current _actionInProgress state, and the old buttons are discarded together with
        // their click handlers.
        ChecksPanel.Children.Clear();

        foreach (var check in _readiness.Checks)
        {
            ChecksPanel.Children.Add(BuildCheckRow(check));
        }

        // For example, if CanAttemptEnableKiosk is true while an action runs, the button stays
        // disabled until the finally block in ActionButton_OnClick refreshes again.
        EnableKioskButton.IsEnabled = _readiness.CanAttemptEnableKiosk && !_actionInProgress;
        // The label follows the same flag that selects the stronger confirmation text in
        // EnableKioskButton_OnClick.
        EnableKioskButton.Content = _readiness.RequiresWarningOverride
            ? "Continue and enable kiosk"
            : "Enable kiosk mode";
    }

    private UIElement BuildCheckRow(KioskSetupCheckResult check)
    {
        var colors = GetSeverityColors(check.Severity);

        var border = new Border
        {
            Margin = new Thickness(0, 0, 0, 10),
            Padding = new Thickness(14, 12, 14, 12),
            Background = colors.Background,
            BorderBrush = colors.Border,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6)
        };

        var grid = new Grid();
        // The auto column holds the 60-wide severity label, and the star column takes the
        // remaining width so that title and detail wrap.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        var statusText = new TextBlock
        {
            Width = 60,
            Margin = new Thickness(0, 0, 12, 0),
            Text = GetSeverityLabel(check.Severity),
            FontFamily = new FontFamily("Bahnschrift SemiCondensed"),
            FontSize = 14,
            FontWeight = FontWeights.Bold,
            Foreground = colors.Foreground,
            VerticalAlignment = VerticalAlignment.Top
        };
        Grid.SetColumn(statusText, 0);
        grid.Children.Add(statusText);

        var content = new StackPanel();
        Grid.SetColumn(content, 1);

        content.Children.Add(new TextBlock
        {
            Text = check.Title,
            FontFamily = new FontFamily("Bahnschrift SemiCondensed"),
            FontSize = 18,
            FontWeight = FontWeights.SemiBold,
            Foreground = new SolidColorBrush(Color.FromRgb(27, 27, 27)),
            TextWrapping = TextWrapping.Wrap
        });

        content.Children.Add(new TextBlock
        {
            Margin = new Thickness(0, 4, 0, 0),
            Text = check.Detail,
            FontFamily = new FontFamily("Bahnschrift"),
            FontSize = 14,
            Foreground = new SolidColorBrush(Color.FromRgb(81, 69, 56)),
            TextWrapping = TextWrapping.Wrap
        });

        // Checks without actions get no button panel, and so no extra top margin.
        if (check.Actions.Count > 0)
        {
            var actionsPanel = new WrapPanel
            {
                Margin = new Thickness(0, 10, 0, 0)
            };

            foreach (var action in check.Actions)
            {
                var button = new Button
                {
                    MinWidth = 120,
                    Margin = new Thickness(0, 0, 8, 8),
                    Padding = new Thickness(12, 8, 12, 8),
                    Content = action.Label,
                    Tag = action.Kind,
                    IsEnabled = !_actionInProgress,
                    FontFamily = new FontFamily("Bahnschrift SemiCondensed"),
                    FontSize = 15,
                    FontWeight = FontWeights.SemiBold,
                    Background = new SolidColorBrush(Color.FromRgb(240, 235, 227)),
                    BorderBrush = new SolidColorBrush(Color.FromRgb(203, 185, 165)),
                    Foreground = new SolidColorBrush(Color.FromRgb(27, 27, 27))
                };
                button.Click += ActionButton_OnClick;
                actionsPanel.Children.Add(button);
            }

            content.Children.Add(actionsPanel);
        }

        grid.Children.Add(content);
        border.Child = grid;
        return border;
    }

    /// <summary>
    /// Any severity other than Warning and Blocked is labelled OK.
    /// </summary>
    private static string GetSeverityLabel(KioskSetupCheckSeverity severity) => severity switch
    {
        KioskSetupCheckSeverity.Warning => "WARN",
        KioskSetupCheckSeverity.Blocked => "BLOCK",
        _ => "OK"
    };

    /// <summary>
    /// Each entry gives background, border and text brushes, in that order.
    /// </summary>
    private static SeverityColors GetSeverityColors(KioskSetupCheckSeverity severity) => severity switch
    {
        KioskSetupCheckSeverity.Warning => new SeverityColors(
            new SolidColorBrush(Color.FromRgb(255, 241, 222)),
            new SolidColorBrush(Color.FromRgb(217, 164, 74)),
            new SolidColorBrush(Color.FromRgb(138, 75, 0))),
        KioskSetupCheckSeverity.Blocked => new SeverityColors(
            new SolidColorBrush(Color.FromRgb(251, 233, 232)),
            new SolidColorBrush(Color.FromRgb(214, 165, 161)),
            new SolidColorBrush(Color.FromRgb(107, 29, 29))),
        _ => new SeverityColors(
            new SolidColorBrush(Color.FromRgb(232, 245, 236)),
            new SolidColorBrush(Color.FromRgb(178, 217, 190)),
            new SolidColorBrush(Color.FromRgb(31, 93, 56)))
    };

    private void EnableKioskButton_OnClick(object sender, RoutedEventArgs e)
    {
        // A second check beside IsEnabled, so a click is ignored whenever the last evaluated
        // readiness forbids enabling.
        if (!_readiness.CanAttemptEnableKiosk)
        {
            return;
        }

        var message = _readiness.RequiresWarningOverride
            ? "Some setup checks need attention. Continue anyway and set this Windows account to start in kiosk mode?"
            : "Set this Windows account to start in kiosk mode?";

        if (MessageBox.Show(
                this,
                message,
                "Enable Kiosk Mode",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question) != MessageBoxResult.Yes)
        {
            return;
        }

        // Only the flag is set here; actually enabling kiosk mode is left to the caller once
        // ShowDialog returns true.
        ShouldEnableKiosk = true;
        DialogResult = true;
    }

    private void DismissButton_OnClick(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    private async void ActionButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Ignores any sender that is not a Button whose Tag holds a KioskSetupActionKind, as well
        // as clicks made while another action is running.
        if (sender is not Button { Tag: KioskSetupActionKind kind } || _actionInProgress)
        {
            return;
        }

        _actionInProgress = true;
        // Refreshes before awaiting so that every button is rebuilt disabled for the duration of
        // the action.
        RefreshReadiness();

        try
        {
            await _handleActionAsync(kind, this);
        }
        catch (Exception ex)
        {
            // A failed action is reported, and the dialog stays open so the user can retry or
            // dismiss it.
            MessageBox.Show(
                this,
                "The setup action could not be completed." + Environment.NewLine +
                Environment.NewLine + ex.Message,
                "Kiosk Setup",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
        }
        finally
        {
            // Runs on success and on failure alike, clearing the flag and evaluating readiness
            // again so that the rows reflect whatever the action changed.
            _actionInProgress = false;
            RefreshReadiness();
        }
    }

    /// <summary>
    /// Groups the three brushes that style one check row for a given severity.
    /// </summary>
    private sealed record SeverityColors(Brush Background, Brush Border, Brush Foreground);
}
