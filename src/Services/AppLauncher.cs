using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ZalroZa.Services;

/// <summary>
/// Starts, finds, shows, minimizes and closes the programs the station runs (Meta Link, the
/// simulator, Explorer), and opens web pages.
/// </summary>
public sealed class AppLauncher
{
    private const int SwShowMinimized = 2;
    private const int SwRestore = 9;

    private readonly FileLogger _logger;

    public AppLauncher(FileLogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// A rooted path must exist; a bare name such as explorer.exe is left for Windows to find.
    /// </summary>
    public Process StartProcess(string path, ProcessWindowStyle windowStyle = ProcessWindowStyle.Normal)
    {
        if (Path.IsPathRooted(path) && !File.Exists(path))
        {
            throw new FileNotFoundException("Executable was not found.", path);
        }

        var startInfo = new ProcessStartInfo(path)
        {
            UseShellExecute = true,
            WindowStyle = windowStyle,
            WorkingDirectory = Path.GetDirectoryName(path) ?? string.Empty
        };

        _logger.Info($"Starting '{path}' ({windowStyle}).");
        return Process.Start(startInfo) ?? throw new InvalidOperationException($"'{path}' did not start a process.");
    }

    public bool IsProcessRunning(string path) => FindProcesses(path).Count > 0;

    public void OpenUrl(string url)
    {
        _logger.Info($"Opening '{url}'.");
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    }

    /// <summary>
    /// A program started minimized may still open its window normally, so this waits for the
    /// window and minimizes it; nothing happens when no window shows within the timeout.
    /// </summary>
    public async Task EnsureMinimizedAsync(int processId, TimeSpan timeout)
    {
        var deadline = DateTime.UtcNow + timeout;
        while (DateTime.UtcNow < deadline)
        {
            try
            {
                using var process = Process.GetProcessById(processId);
                process.Refresh();
                if (process.MainWindowHandle != IntPtr.Zero)
                {
                    ShowWindow(process.MainWindowHandle, SwShowMinimized);
                    return;
                }
            }
            catch (ArgumentException)
            {
                // The process has exited; there is nothing to minimize.
                return;
            }

            await Task.Delay(200);
        }

        _logger.Warning($"Process {processId} showed no window within {timeout.TotalSeconds:0} s to minimize.");
    }

    /// <summary>
    /// Asks each process started from path to close its window, and ends the ones that are still
    /// running after the grace period.
    /// </summary>
    public void CloseProcess(string path, TimeSpan gracePeriod)
    {
        foreach (var process in FindProcesses(path))
        {
            using (process)
            {
                _logger.Info($"Closing '{path}' (process {process.Id}).");
                if (!process.CloseMainWindow() || !process.WaitForExit((int)gracePeriod.TotalMilliseconds))
                {
                    process.Kill(entireProcessTree: true);
                }
            }
        }
    }

    /// <summary>
    /// Both answers come from one look at the processes, since the app chips ask twice a second.
    /// </summary>
    public (bool HasMainWindow, bool HasVisibleNonMinimizedWindow) InspectMainWindow(string path)
    {
        var handles = FindMainWindows(path);
        return (handles.Count > 0, handles.Any(handle => IsWindowVisible(handle) && !IsIconic(handle)));
    }

    public void ShowMainWindow(string path)
    {
        foreach (var handle in FindMainWindows(path))
        {
            ShowWindow(handle, SwRestore);
            SetForegroundWindow(handle);
        }
    }

    public void MinimizeMainWindow(string path)
    {
        foreach (var handle in FindMainWindows(path))
        {
            ShowWindow(handle, SwShowMinimized);
        }
    }

    private static List<IntPtr> FindMainWindows(string path)
    {
        var handles = new List<IntPtr>();
        foreach (var process in FindProcesses(path))
        {
            using (process)
            {
                if (process.MainWindowHandle != IntPtr.Zero)
                {
                    handles.Add(process.MainWindowHandle);
                }
            }
        }

        return handles;
    }

    /// <summary>
    /// Matches by name first, then by the full path of the main module, so a same-named program
    /// elsewhere does not count. A process whose module cannot be read is skipped.
    /// </summary>
    private static List<Process> FindProcesses(string path)
    {
        var matches = new List<Process>();
        if (string.IsNullOrWhiteSpace(path))
        {
            return matches;
        }

        var fullPath = Path.GetFullPath(path);
        foreach (var process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(path)))
        {
            try
            {
                if (string.Equals(process.MainModule?.FileName, fullPath, StringComparison.OrdinalIgnoreCase))
                {
                    matches.Add(process);
                    continue;
                }
            }
            catch (Exception)
            {
                // Access denied or the process exited while being read.
            }

            process.Dispose();
        }

        return matches;
    }

    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr handle, int command);

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr handle);

    [DllImport("user32.dll")]
    private static extern bool IsWindowVisible(IntPtr handle);

    [DllImport("user32.dll")]
    private static extern bool IsIconic(IntPtr handle);
}
