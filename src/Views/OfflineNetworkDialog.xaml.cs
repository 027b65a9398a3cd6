/*
 * Tells the operator that the station is offline, either because the connection just dropped or
 * because it started without one. Continuing offline returns false. Opening the Wi-Fi picker
 * returns true once the picker launches. If it fails to launch, a warning is shown and the dialog
 * stays open so the operator can still choose to continue offline.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace ZalroZa.Views;

public partial class OfflineNetworkDialog : Window
{
    public OfflineNetworkDialog(bool connectionLost)
    {
        InitializeComponent();
        StatusText.Text = connectionLost
            ? "This station just lost its network connection."
            : "This station started without network access.";
    }

    private void ContinueOfflineButton_OnClick(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    private void OpenWifiButton_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            Process.Start(new ProcessStartInfo("ms-availablenetworks:")
            {
                UseShellExecute = true,
            });
            // DialogResult becomes true only after Process.Start returns without throwing; a
            // launch failure leaves the dialog open.
            DialogResult = true;
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                this,
                $"Could not open the Wi-Fi picker.\n\n{ex.Message}",
                "Wi-Fi Error",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
        }
    }
}
