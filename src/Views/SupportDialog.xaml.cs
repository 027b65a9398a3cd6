using System;
using System.Windows;
using ZalroZa.Services;

namespace ZalroZa.Views;

/// <summary>
/// Shows the support snapshot as the same text that Copy puts on the clipboard, so what staff
/// read out and what they paste match.
/// </summary>
public partial class SupportDialog : Window
{
    private readonly string _text;

    public SupportDialog(SupportDiagnosticsSnapshot snapshot)
    {
        InitializeComponent();
        _text = snapshot.ToClipboardText();
        DetailsText.Text = _text;
    }

    private void CopyButton_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // Another program holding the clipboard makes SetText throw.
            Clipboard.SetText(_text);
            CopyStatusText.Text = "Copied to clipboard.";
        }
        catch (Exception ex)
        {
            CopyStatusText.Text = $"Could not copy: {ex.Message}";
        }

        CopyStatusText.Visibility = Visibility.Visible;
    }
}
