/*
 * Tests the station's decision logic: StationStatePolicy's ordered state table,
 * LinkConfirmationPolicy's confirmation, loss, fallback timer and manual prompt, and
 * ReadinessStepBuilder's three rows. Snapshots derive from Worst through with-expressions. The
 * link tests feed each result's State into the next Evaluate call with a clock counted in seconds
 * from Start, so each test reads as a timeline of calls.
 */
using ZalroZa.Models;
using ZalroZa.Services;
using ZalroZa.UI;

namespace ZalroZa.Tests;

public sealed class StationLogicTests
{
    /// <summary>
    /// This fallback delay is passed to every Evaluate call, and the timer assertions below are
    /// measured against its 15 seconds.
    /// </summary>
    private static readonly TimeSpan Delay = TimeSpan.FromSeconds(15);
    private static readonly DateTimeOffset Start = new(2026, 12, 14, 9, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// A snapshot in which every row of the state table holds at once.
    /// </summary>
    private static readonly StationSnapshot Worst = new(
        MetaPathExists: false, VrPathExists: false, MetaRunning: false, VrRunning: true, LinkConfirmed: false,
        AutoLinkDetectedNow: false, SessionLinkConfirmed: false, LinkConfirmationSource: LinkConfirmationSource.None,
        LinkFallbackPromptPending: false, ShouldShowLinkManualPrompt: false, HeadsetCheckEnabled: true,
        HeadsetStatus: new UsbHeadsetStatus(UsbHeadsetState.NotDetected, "none"), HeadsetConnected: false,
        RequiresCordPower: true, PreviousState: null, PreviousVrRunning: false, LaunchRequestedRecently: true);

    [Fact]
    public void EachStateTableRowWinsOverTheRowsBelowIt()
    {
        // Fixes accumulate, so each row is resolved with every row above it already fixed and
        // every row below it still true. The middle flag is Resolve's restart argument: its single
        // false step shows that a session with VrRunning and a confirmed link is live once no
        // restart is pending, and the next step turns both off to reach Launching.
        var steps = new (Func<StationSnapshot, StationSnapshot> Fix, bool Restart, StationState Expected)[]
        {
            (s => s, true, StationState.MetaLinkMissing),
            (s => s with { MetaPathExists = true }, true, StationState.SimulatorMissing),
            (s => s with { VrPathExists = true }, true, StationState.SessionLinkLost),
            (s => s with { LinkConfirmed = true }, true, StationState.RestartRequired),
            (s => s, false, StationState.SessionLiveHealthy),
            (s => s with { VrRunning = false, LinkConfirmed = false }, true, StationState.Launching),
            (s => s with { LaunchRequestedRecently = false }, true, StationState.MetaLinkNotRunning),
            (s => s with { MetaRunning = true }, true, StationState.HeadsetNotConnected),
            (s => s with { HeadsetConnected = true }, true, StationState.WaitingForLink),
            (s => s with { LinkConfirmed = true }, true, StationState.CordPowerRequired),
            (s => s with { RequiresCordPower = false }, true, StationState.ReadyToStart)
        };

        var snapshot = Worst;
        foreach (var (fix, restart, expected) in steps)
        {
            snapshot = fix(snapshot);
            var state = StationStatePolicy.Resolve(snapshot, restart);
            Assert.Equal(expected, state);
        }

        // With the headset check off, an unconnected headset no longer keeps the station from
        // ReadyToStart.
        Assert.Equal(StationState.ReadyToStart, StationStatePolicy.Resolve(snapshot with { HeadsetCheckEnabled = false, HeadsetConnected = false }, false));
        Assert.Equal(ContextualActionKind.StartTraining, StationStatePolicy.GetPrimaryAction(StationState.ReadyToStart));
        Assert.Equal(StationSeverity.Error, StationStatePolicy.GetSeverity(StationState.SessionLinkLost));
    }

    /// <summary>
    /// HeadsetConnected is true only for Detected or PoweredOn, so CheckFailed and NotDetected both
    /// count as unconnected. The seconds argument offsets NowUtc from Start.
    /// </summary>
    private static LinkConfirmationInputs Inputs(bool autoDetected = false, UsbHeadsetState headset = UsbHeadsetState.Detected,
        bool metaRunning = true, double seconds = 0)
        => new()
        {
            MetaRunning = metaRunning,
            HeadsetState = headset,
            HeadsetConnected = headset is UsbHeadsetState.Detected or UsbHeadsetState.PoweredOn,
            AutoLinkDetectedNow = autoDetected,
            AutoDetectionSource = autoDetected ? LinkConfirmationSource.ProcessName : LinkConfirmationSource.None,
            NowUtc = Start.AddSeconds(seconds)
        };

    [Fact]
    public void AutoDetectionConfirmsAndItsLossStartsTheFallbackTimer()
    {
        // An auto-detected link confirms at once and records ProcessName as its source.
        var confirmed = LinkConfirmationPolicy.Evaluate(new LinkConfirmationRuntimeState(), Inputs(autoDetected: true), Delay);
        Assert.True(confirmed.LinkConfirmed);
        Assert.Equal(LinkConfirmationSource.ProcessName, confirmed.State.ConfirmationSource);

        // At 5 s the auto link is gone, so confirmation drops, an invalidation message appears and
        // the fallback timer starts.
        var lost = LinkConfirmationPolicy.Evaluate(confirmed.State, Inputs(seconds: 5), Delay);
        Assert.False(lost.LinkConfirmed);
        Assert.NotEmpty(lost.InvalidationMessage);
        Assert.True(lost.FallbackPromptPending);

        // At 19 s, 14 s have passed since the loss, which is under the 15 s delay, so the prompt
        // is still pending. The message is not repeated.
        var stillWaiting = LinkConfirmationPolicy.Evaluate(lost.State, Inputs(seconds: 19), Delay);
        Assert.True(stillWaiting.FallbackPromptPending);
        Assert.Empty(stillWaiting.InvalidationMessage);

        // At 20 s exactly 15 s have passed, so the prompt is due and the pending flag clears,
        // which shows the delay boundary is inclusive.
        var prompt = LinkConfirmationPolicy.Evaluate(stillWaiting.State, Inputs(seconds: 20), Delay);
        Assert.True(prompt.ShouldShowManualPrompt);
        Assert.False(prompt.FallbackPromptPending);

        // Once MarkManualPromptShown is applied, the prompt does not come back, even at 60 s.
        var shown = LinkConfirmationPolicy.MarkManualPromptShown(prompt.State);
        Assert.False(LinkConfirmationPolicy.Evaluate(shown, Inputs(seconds: 60), Delay).ShouldShowManualPrompt);
    }

    [Fact]
    public void ManualConfirmationHoldsUntilMetaLinkClosesOrTheHeadsetIsUnplugged()
    {
        var manual = LinkConfirmationPolicy.ConfirmManually(new LinkConfirmationRuntimeState());

        // CheckFailed holds a manual confirmation even at 100 s, since a failed scan says nothing
        // about the headset.
        var held = LinkConfirmationPolicy.Evaluate(manual, Inputs(headset: UsbHeadsetState.CheckFailed, seconds: 100), Delay);
        Assert.True(held.LinkConfirmed);
        Assert.Equal(LinkConfirmationSource.Manual, held.State.ConfirmationSource);

        // NotDetected ends the confirmation with an "unplugged" message and resets the state to
        // its default.
        var unplugged = LinkConfirmationPolicy.Evaluate(held.State, Inputs(headset: UsbHeadsetState.NotDetected), Delay);
        Assert.False(unplugged.LinkConfirmed);
        Assert.Contains("unplugged", unplugged.InvalidationMessage);
        Assert.Equal(new LinkConfirmationRuntimeState(), unplugged.State);

        // MetaRunning false ends the confirmation with its own message. Evaluated again while
        // MetaRunning is still false, the message is not repeated.
        var closed = LinkConfirmationPolicy.Evaluate(manual, Inputs(metaRunning: false), Delay);
        Assert.Contains("Meta Link closed", closed.InvalidationMessage);
        Assert.Empty(LinkConfirmationPolicy.Evaluate(closed.State, Inputs(metaRunning: false), Delay).InvalidationMessage);
    }

    [Fact]
    public void ReadinessStepsFollowTheSnapshot()
    {
        // The install is now found while nothing runs or connects. Worst's headset check stays on
        // with a NotDetected status.
        var ready = Worst with
        {
            MetaPathExists = true, MetaRunning = false, HeadsetConnected = false, LinkConfirmed = false
        };

        Assert.Equal(ReadinessStepState.Attention, ReadinessStepBuilder.BuildMetaStep(Worst, false).State);
        Assert.Equal(ReadinessStepState.Pending, ReadinessStepBuilder.BuildMetaStep(ready, false).State);
        Assert.Equal(ReadinessStepState.InProgress, ReadinessStepBuilder.BuildMetaStep(ready, true).State);
        // MetaRunning outranks the session flag.
        Assert.Equal(ReadinessStepState.Complete, ReadinessStepBuilder.BuildMetaStep(ready with { MetaRunning = true }, true).State);

        Assert.Equal(ReadinessStepState.Pending, ReadinessStepBuilder.BuildHeadsetStep(ready).State);
        Assert.Equal(ReadinessStepState.Complete, ReadinessStepBuilder.BuildHeadsetStep(ready with { HeadsetCheckEnabled = false }).State);
        var failed = ready with { HeadsetStatus = new UsbHeadsetStatus(UsbHeadsetState.CheckFailed, "scan failed") };
        // A failed scan's own detail text passes straight into the row.
        Assert.Equal("scan failed", ReadinessStepBuilder.BuildHeadsetStep(failed).Detail);

        // With MetaRunning and HeadsetConnected both true, the link row's gate is passed, so an
        // empty message gives InProgress.
        var linked = ready with { MetaRunning = true, HeadsetConnected = true };
        Assert.Equal(ReadinessStepState.InProgress, ReadinessStepBuilder.BuildLinkStep(linked, "").State);
        Assert.Equal("Link was lost.", ReadinessStepBuilder.BuildLinkStep(linked, "Link was lost.").Detail);
        // A confirmed link ignores the lost message, and the Manual and ProcessPath sources
        // produce different details.
        var manual = ReadinessStepBuilder.BuildLinkStep(linked with { LinkConfirmed = true, LinkConfirmationSource = LinkConfirmationSource.Manual }, "Link was lost.");
        var auto = ReadinessStepBuilder.BuildLinkStep(linked with { LinkConfirmed = true, LinkConfirmationSource = LinkConfirmationSource.ProcessPath }, "");
        Assert.Equal(ReadinessStepState.Complete, manual.State);
        Assert.NotEqual(manual.Detail, auto.Detail);
    }
}
