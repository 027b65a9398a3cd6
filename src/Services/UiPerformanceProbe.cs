using System;
using System.Diagnostics;

namespace ZalroZa.Services;

/// <summary>
/// Helper for measuring potentially-expensive UI-thread operations.
/// Logging is gated behind a threshold so steady-state launches stay quiet;
/// only operations slower than the threshold produce a breadcrumb.
/// </summary>
internal static class UiPerformanceProbe
{
    /// <summary>
    /// Per-operation budget for a single UI-thread operation: 16 ms (one frame).
    /// </summary>
    public static readonly TimeSpan DispatcherBudget = TimeSpan.FromMilliseconds(16);

    /// <summary>
    /// Log threshold. Operations that complete in less than this elapsed
    /// time produce no log entry. Operations that reach it are surfaced as warnings.
    /// </summary>
    public static readonly TimeSpan SlowOperationThreshold = TimeSpan.FromMilliseconds(50);

    /// <summary>
    /// True when the measured elapsed time met or exceeded the configured threshold.
    /// </summary>
    public static bool ShouldLog(TimeSpan elapsed, TimeSpan threshold) => elapsed >= threshold;

    /// <summary>
    /// Measures <paramref name="action"/> with a stopwatch and emits a
    /// warning log when the elapsed wall time meets or exceeds
    /// <paramref name="threshold"/>.
    /// </summary>
    public static T Measure<T>(FileLogger logger, string operation, TimeSpan threshold, Func<T> action)
    {
        // Wall-clock timing, so time the action spends waiting also counts toward the threshold.
        var sw = Stopwatch.StartNew();
        try
        {
            return action();
        }
        finally
        {
            // Runs in finally, so a throwing action is still timed and logged. The exception still
            // propagates to the caller.
            LogIfSlow(logger, operation, sw.Elapsed, threshold);
        }
    }

    /// <summary>
    /// Void overload for actions that produce no return value.
    /// </summary>
    public static void Measure(FileLogger logger, string operation, TimeSpan threshold, Action action)
    {
        var sw = Stopwatch.StartNew();
        try
        {
            action();
        }
        finally
        {
            LogIfSlow(logger, operation, sw.Elapsed, threshold);
        }
    }

    /// <summary>
    /// Logs a warning when <paramref name="elapsed"/> meets or exceeds <paramref name="threshold"/>.
    /// </summary>
    public static void LogIfSlow(FileLogger logger, string operation, TimeSpan elapsed, TimeSpan threshold)
    {
        // The check is inclusive. With the 50 ms threshold, exactly 50 ms logs and 49.9 ms does
        // not.
        if (!ShouldLog(elapsed, threshold))
            return;
        // The 0.# format keeps at most one decimal: 52.37 ms prints as 52.4 and 50.0 as 50.
        logger.Warning($"[PERF] {operation} took {elapsed.TotalMilliseconds:0.#} ms.");
    }
}
