using System.Text;

namespace ZalroZa.Services;

/// <summary>
/// Appends dated lines to one file a day. Logging must never take the launcher down, so every
/// write failure is swallowed.
/// </summary>
public sealed class FileLogger
{
    public const string DefaultLogDirectory = @"C:\AlnoTro\Logs";

    private readonly string _logDirectory;
    private readonly object _sync = new();

    public FileLogger(string logDirectory)
    {
        _logDirectory = logDirectory;
    }

    public static FileLogger CreateDefault() => new(DefaultLogDirectory);

    public void Info(string message) => Write("INFO", message);

    public void Warning(string message) => Write("WARN", message);

    public void Error(string message, Exception? exception = null)
        => Write("ERROR", exception is null ? message : $"{message} {exception}");

    private void Write(string level, string message)
    {
        try
        {
            var now = DateTimeOffset.Now;
            var path = Path.Combine(_logDirectory, $"launcher-{now:yyyy-MM-dd}.log");
            lock (_sync)
            {
                Directory.CreateDirectory(_logDirectory);
                File.AppendAllText(path, $"{now:yyyy-MM-dd HH:mm:ss.fff zzz} [{level}] {message}{Environment.NewLine}", Encoding.UTF8);
            }
        }
        catch
        {
            // A full disk or a locked file must not stop the launcher.
        }
    }
}
