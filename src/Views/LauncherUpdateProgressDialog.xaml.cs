/*
 * Shows progress while the launcher update runs and blocks every close the user tries. The owner
 * sends in updates through ApplyProgress and ends the window with CloseDialog, which is the only
 * way OnClosing lets a close through.
 */
using System.Windows;
using ZalroZa.Services;

namespace ZalroZa.Views;

public partial class LauncherUpdateProgressDialog : Window
{
    private bool _allowClose;

    public LauncherUpdateProgressDialog(string version)
    {
        InitializeComponent();
        VersionText.Text = $"AlnoTro Launcher {version}";
    }

    public void ApplyProgress(LauncherUpdateProgressInfo progress)
    {
        StatusText.Text = progress.StatusText;
        DetailText.Text = progress.DetailText;
        UpdateProgressBar.IsIndeterminate = progress.IsIndeterminate;
        // While the bar is indeterminate its Value is left alone, so the last percent shows again
        // when it switches back.
        if (!progress.IsIndeterminate)
        {
            UpdateProgressBar.Value = progress.ProgressPercent;
        }
    }

    public void CloseDialog()
    {
        _allowClose = true;
        Close();
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        if (!_allowClose)
        {
            e.Cancel = true;
            return;
        }

        base.OnClosing(e);
    }
}
