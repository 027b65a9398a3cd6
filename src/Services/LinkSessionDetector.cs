using System.Diagnostics;

namespace ZalroZa.Services;

/// <summary>
/// None comes first, so an unset source reads as not confirmed.
/// </summary>
public enum LinkConfirmationSource
{
    None,
    ProcessName,
    ProcessPath,
    Manual
}

/// <summary>
/// Detail names what matched, or why nothing did, for the log and the Link step.
/// </summary>
public sealed record LinkAutoDetectionResult(bool IsDetected, LinkConfirmationSource Source, string Detail);

/// <summary>
/// Spots a running Link session from the processes Meta's software starts only while Link is
/// active: by process name first, then by a hint in a process's executable path.
/// </summary>
public sealed class LinkSessionDetector
{
    private readonly FileLogger _logger;

    public LinkSessionDetector(FileLogger logger)
    {
        _logger = logger;
    }

    public LinkAutoDetectionResult Detect(IReadOnlyList<string> processNames, IReadOnlyList<string> pathHints)
    {
        try
        {
            foreach (var name in processNames.Where(name => !string.IsNullOrWhiteSpace(name)))
            {
                var processes = Process.GetProcessesByName(name);
                var found = processes.Length > 0;
                Array.ForEach(processes, process => process.Dispose());
                if (found)
                {
                    return new LinkAutoDetectionResult(true, LinkConfirmationSource.ProcessName, $"Process '{name}' is running.");
                }
            }

            var hints = pathHints.Where(hint => !string.IsNullOrWhiteSpace(hint)).ToArray();
            if (hints.Length > 0)
            {
                foreach (var process in Process.GetProcesses())
                {
                    using (process)
                    {
                        var path = TryGetPath(process);
                        var hint = path is null ? null : hints.FirstOrDefault(h => path.Contains(h, StringComparison.OrdinalIgnoreCase));
                        if (hint is not null)
                        {
                            return new LinkAutoDetectionResult(true, LinkConfirmationSource.ProcessPath, $"Process '{path}' matches '{hint}'.");
                        }
                    }
                }
            }

            return new LinkAutoDetectionResult(false, LinkConfirmationSource.None, "No Link process is running.");
        }
        catch (Exception ex)
        {
            _logger.Warning($"Link detection failed: {ex.Message}");
            return new LinkAutoDetectionResult(false, LinkConfirmationSource.None, $"Link detection failed: {ex.Message}");
        }
    }

    private static string? TryGetPath(Process process)
    {
        try
        {
            return process.MainModule?.FileName;
        }
        catch (Exception)
        {
            // System processes and ones that just exited cannot be read.
            return null;
        }
    }
}
