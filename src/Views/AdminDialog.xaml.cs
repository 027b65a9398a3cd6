/*
 * Shows the current user's shell state and returns the administrator's choice. Each action button
 * stores an AdminDialogAction in SelectedAction and closes the window with DialogResult true,
 * while Close returns false. The caller passes either a status or an error text; without a status,
 * both kiosk buttons are disabled.
 */
using System.Windows;
using ZalroZa.Models;

namespace ZalroZa.Views;

public partial class AdminDialog : Window
{
    public AdminDialog(KioskShellStatus? shellStatus, string? shellStatusError)
    {
        InitializeComponent();
        // Starts at None so that a caller reading it after Close, which sets DialogResult false,
        // sees no action.
        SelectedAction = AdminDialogAction.None;
        ApplyShellStatus(shellStatus, shellStatusError);
    }

    public AdminDialogAction SelectedAction { get; private set; }

    private void ApplyShellStatus(KioskShellStatus? shellStatus, string? shellStatusError)
    {
        // A null status means the shell could not be read. The caller's error text replaces the
        // generic detail when it has content.
        if (shellStatus == null)
        {
            ShellStatusText.Text = "Shell status unavailable";
            ShellDetailText.Text = string.IsNullOrWhiteSpace(shellStatusError)
                ? "Windows shell status could not be read."
                : shellStatusError;
            EnableKioskButton.IsEnabled = false;
            RemoveKioskButton.IsEnabled = false;
            return;
        }

        // Any mode other than the three named ones gets the custom label, and its detail then
        // shows RawValue as given.
        ShellStatusText.Text = shellStatus.Mode switch
        {
            KioskShellMode.Launcher => "AlnoTro launcher",
            KioskShellMode.Explorer => "Windows Explorer",
            KioskShellMode.Missing => "Default Windows shell",
            _ => "Custom shell"
        };

        ShellDetailText.Text = shellStatus.Mode switch
        {
            KioskShellMode.Launcher => "This account already starts in the AlnoTro launcher.",
            KioskShellMode.Explorer => "This account currently starts in normal Windows Explorer.",
            KioskShellMode.Missing => "No current-user shell value is set. Windows normally falls back to Explorer.",
            _ => $"Current shell value: {shellStatus.RawValue}"
        };

        // Remove is disabled only when the status reports an Explorer shell; this method leaves
        // Enable as it is.
        RemoveKioskButton.IsEnabled = !shellStatus.IsExplorerShell;
    }

    private void OpenWindowsButton_OnClick(object sender, RoutedEventArgs e)
    {
        Complete(AdminDialogAction.OpenWindows);
    }

    private void EnableKioskButton_OnClick(object sender, RoutedEventArgs e)
    {
        Complete(AdminDialogAction.EnableKiosk);
    }

    private void RemoveKioskButton_OnClick(object sender, RoutedEventArgs e)
    {
        Complete(AdminDialogAction.RemoveKiosk);
    }

    private void RecheckButton_OnClick(object sender, RoutedEventArgs e)
    {
        Complete(AdminDialogAction.Recheck);
    }

    private void CloseButton_OnClick(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    private void Complete(AdminDialogAction action)
    {
        SelectedAction = action;
        // SelectedAction is assigned first because setting DialogResult closes the window, and the
        // caller reads the action after that.
        DialogResult = true;
    }
}
