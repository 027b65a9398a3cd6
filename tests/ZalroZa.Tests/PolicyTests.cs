/*
 * Tests small policy helpers, one rule each: DistinctStateGate dropping repeated values, the
 * refresh interval chosen for each station state, which battery readings ask for the cord, when
 * the offline warning closes, and UiPerformanceProbe's slow-operation threshold. The threshold
 * test reads back the single log file that FileLogger writes in a temp folder.
 */
using ZalroZa.Models;
using ZalroZa.Services;

namespace ZalroZa.Tests;

public sealed class PolicyTests
{
    [Fact]
    public void DistinctStateGateDropsRepeatsUntilForcedOrReset()
    {
        var gate = new DistinctStateGate<string>();

        // The sequence is: a repeat is dropped, force lets it through anyway, a new value passes,
        // and Reset forgets the last value so "b" passes again.
        Assert.True(gate.ShouldApply("a"));
        Assert.False(gate.ShouldApply("a"));
        Assert.True(gate.ShouldApply("a", force: true));
        Assert.True(gate.ShouldApply("b"));
        gate.Reset();
        Assert.True(gate.ShouldApply("b"));
    }

    [Fact]
    public void OnlySteadyStatesPollSlowly()
    {
        foreach (var state in Enum.GetValues<StationState>())
        {
            // Looping over every enum value means any state added later must use the active
            // interval unless it joins ReadyToStart and SessionLiveHealthy here.
            var expected = state is StationState.ReadyToStart or StationState.SessionLiveHealthy
                ? StationRefreshPolicy.SteadyFullRefreshInterval
                : StationRefreshPolicy.ActiveFullRefreshInterval;
            Assert.Equal(expected, StationRefreshPolicy.GetFullRefreshInterval(state));
        }
    }

    [Fact]
    public void OnlyAConfirmedBatteryRunAsksForTheCord()
    {
        // Only OnBattery asks for the cord. Unknown and PluggedIn do not, whatever the charge.
        Assert.True(PcPowerStartPolicy.RequiresCordPower(new PcBatteryStatus(PcBatteryState.OnBattery, 40)));
        Assert.False(PcPowerStartPolicy.RequiresCordPower(new PcBatteryStatus(PcBatteryState.Unknown, null)));
        Assert.False(PcPowerStartPolicy.RequiresCordPower(new PcBatteryStatus(PcBatteryState.PluggedIn, 40)));
    }

    [Fact]
    public void TheOfflineWarningIsDismissedOnlyWhileOpenAndOnline()
    {
        Assert.True(OfflineNetworkWarningPolicy.ShouldDismiss(networkAvailable: true, warningOpen: true));
        Assert.False(OfflineNetworkWarningPolicy.ShouldDismiss(networkAvailable: true, warningOpen: false));
        Assert.False(OfflineNetworkWarningPolicy.ShouldDismiss(networkAvailable: false, warningOpen: true));
    }

    [Fact]
    public void TheSlowOperationThresholdIsInclusive()
    {
        using var temp = new TempDirectory();
        var logger = new FileLogger(temp.Path);
        var threshold = UiPerformanceProbe.SlowOperationThreshold;

        // A duration 0.1 ms under the threshold is not logged and one exactly at it is, so the
        // comparison is "at least". The expected text shows a 50 ms threshold.
        UiPerformanceProbe.LogIfSlow(logger, "fast", threshold - TimeSpan.FromMilliseconds(0.1), threshold);
        UiPerformanceProbe.LogIfSlow(logger, "edge", threshold, threshold);

        // Single also asserts that the logger wrote exactly one file.
        var log = File.ReadAllText(Directory.GetFiles(temp.Path).Single());
        Assert.DoesNotContain("fast", log);
        Assert.Contains("[PERF] edge took 50 ms.", log);
    }
}
