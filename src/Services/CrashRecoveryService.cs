using System.Diagnostics;
using System.Windows;

namespace ZalroZa.Services;

/// <summary>
/// The last stop after an unhandled exception: tells staff what happened and offers to start the
/// launcher again, since a kiosk shell that just exits leaves the student at a blank screen.
/// </summary>
public sealed class CrashRecoveryService
{
    private readonly FileLogger _logger;

    public CrashRecoveryService(FileLogger logger)
    {
        _logger = logger;
    }

    public void ShowRecoveryDialog(Exception exception)
    {
        var answer = MessageBox.Show(
            "The launcher ran into a problem and has to close.\n\n" + exception.Message +
            "\n\nRestart the launcher now?",
            "AlnoTro Launcher",
            MessageBoxButton.YesNo,
            MessageBoxImage.Error);

        if (answer != MessageBoxResult.Yes)
        {
            _logger.Info("Crash recovery: restart declined.");
            return;
        }

        try
        {
            var path = Environment.ProcessPath ?? throw new InvalidOperationException("The launcher's path is unknown.");
            _logger.Info($"Crash recovery: restarting '{path}'.");
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            _logger.Error("Crash recovery could not restart the launcher.", ex);
        }
    }
}
