using System.Windows;

namespace ZalroZa.Views;

/// <summary>
/// Asks for the admin PIN; the caller checks it against the configured hash only when ShowDialog
/// returns true.
/// </summary>
public partial class PinDialog : Window
{
    public PinDialog()
    {
        InitializeComponent();
    }

    public string Pin => PinBox.Password;

    private void OkButton_OnClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}
