/*
 * Asks whether the link is active, stores the answer in IsLinkActive and closes with a
 * DialogResult that matches it, so ShowDialog returns true only for the Link Active button. The
 * flag and the disabled buttons stop a second click from running, and the clicked button shows a
 * feedback label briefly before the window closes.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using ZalroZa.Models;

namespace ZalroZa.Views;

public partial class LinkConfirmationDialog : Window
{
    private bool _choiceInProgress;

    public LinkConfirmationDialog()
    {
        InitializeComponent();
    }

    public bool IsLinkActive { get; private set; }

    private async void LinkActiveButton_OnClick(object sender, RoutedEventArgs e)
    {
        await CompleteChoiceAsync(isLinkActive: true, clickedButtonLabel: DialogButtonFeedback.LinkActiveConfirmingLabel);
    }

    private async void NotYetButton_OnClick(object sender, RoutedEventArgs e)
    {
        await CompleteChoiceAsync(isLinkActive: false, clickedButtonLabel: DialogButtonFeedback.LinkNotActiveClosingLabel);
    }

    private async Task CompleteChoiceAsync(bool isLinkActive, string clickedButtonLabel)
    {
        if (_choiceInProgress)
        {
            return;
        }

        _choiceInProgress = true;
        IsLinkActive = isLinkActive;
        LinkActiveButton.IsEnabled = false;
        NotYetButton.IsEnabled = false;

        if (isLinkActive)
        {
            LinkActiveButton.Content = clickedButtonLabel;
        }
        else
        {
            NotYetButton.Content = clickedButtonLabel;
        }

        // Yielding at Render priority lets the new label and the disabled buttons paint before the
        // 150 ms pause keeps them on screen; without it the window could close before the feedback
        // is drawn.
        await Dispatcher.Yield(DispatcherPriority.Render);
        await Task.Delay(150);

        DialogResult = isLinkActive;
    }
}
