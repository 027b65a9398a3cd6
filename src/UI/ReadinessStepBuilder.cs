/*
 * Each builder turns one StationSnapshot into a ReadinessStepViewModel by testing its cases in a
 * fixed order and returning at the first one that holds, so an earlier case hides every later one.
 * The view model carries the state, a short label, the detail line, a glyph, the next action, a
 * secondary hint and the troubleshooting tips. Pending rows show their step number ("1", "2" or
 * "3") as the glyph, and the other states share the glyph constants. Unless the link is already
 * confirmed or lost, the link row stays pending while either earlier row is unmet, because it
 * reads the same MetaRunning and headset fields.
 */
using ZalroZa.Models;
using ZalroZa.Services;

namespace ZalroZa.UI;

/// <summary>
/// Builds the three checklist rows the student works through before training: Meta Link, the
/// headset on USB, and Link. Each row says what is true now and what to do next.
/// </summary>
internal static class ReadinessStepBuilder
{
    /// <summary>
    /// These glyphs mark Complete, InProgress and Attention rows. Pending rows use their step
    /// number instead.
    /// </summary>
    private const string CompleteGlyph = "✓";
    private const string InProgressGlyph = "…";
    private const string AttentionGlyph = "!";

    /// <summary>
    /// This one shared empty list is returned on every complete row, so those rows show no tips.
    /// </summary>
    private static readonly TroubleshootingTip[] NoTips = Array.Empty<TroubleshootingTip>();

    /// <summary>
    /// Every BuildMetaStep result except Running carries these tips.
    /// </summary>
    private static readonly TroubleshootingTip[] MetaTips =
    {
        new("Meta Link does not open", "Restart this PC, then press Start Meta Link again."),
        new("Meta Link asks to sign in", "Ask staff to sign in to the station's Meta account.")
    };

    /// <summary>
    /// These appear only while the headset row is not complete, on both the check-failed and
    /// not-connected rows.
    /// </summary>
    private static readonly TroubleshootingTip[] HeadsetTips =
    {
        new("Use the right cable", "Use the Link cable, plugged into a blue USB 3 port on this PC."),
        new("Wake the headset", "Press the headset's power button and put it on once so it wakes up.")
    };

    /// <summary>
    /// Every link row except Active carries these tips.
    /// </summary>
    private static readonly TroubleshootingTip[] LinkTips =
    {
        new("Allow the connection", "Inside the headset, accept the prompt to enable Link or allow access to data."),
        new("Start Link from the headset", "Open Quick Settings in the headset, choose Link and select this PC.")
    };

    /// <summary>
    /// Meta Link launched this session but not yet running shows as starting rather than asking
    /// the student to press the button again.
    /// </summary>
    public static ReadinessStepViewModel BuildMetaStep(StationSnapshot snapshot, bool metaLaunchedThisSession)
    {
        // The path check runs before MetaRunning, so a missing install reads as Attention even if
        // the process is reported running.
        if (!snapshot.MetaPathExists)
        {
            return new(ReadinessStepState.Attention, "Not installed", "Meta Link was not found on this PC.", AttentionGlyph,
                "Ask staff to install Meta Horizon Link.", "Use Get Support if Meta Link should already be installed.", MetaTips);
        }

        // Running beats the session flag, so once MetaRunning is true the row is Complete whether
        // or not it was launched this session.
        if (snapshot.MetaRunning)
        {
            return new(ReadinessStepState.Complete, "Running", "Meta Link is running.", CompleteGlyph,
                "Keep Meta Link open while you train.", string.Empty, NoTips);
        }

        // Only the session flag separates these two rows. For example, launched this session and
        // not yet running gives InProgress with the "…" glyph, and otherwise the row is Pending
        // with glyph "1".
        return metaLaunchedThisSession
            ? new(ReadinessStepState.InProgress, "Starting", "Meta Link is starting.", InProgressGlyph,
                "Wait for Meta Link to open.", "If it has not opened after a minute, press Start Meta Link again.", MetaTips)
            : new(ReadinessStepState.Pending, "Not running", "Meta Link is not running.", "1",
                "Press Start Meta Link.", "If Meta Link does not start, use Get Support.", MetaTips);
    }

    /// <summary>
    /// With the USB check turned off the row is complete, since nothing here can tell otherwise.
    /// </summary>
    public static ReadinessStepViewModel BuildHeadsetStep(StationSnapshot snapshot)
    {
        // This returns before HeadsetConnected or HeadsetStatus is read, so their values do not
        // matter when the check is off.
        if (!snapshot.HeadsetCheckEnabled)
        {
            return new(ReadinessStepState.Complete, "Not checked", "The USB headset check is turned off on this station.", CompleteGlyph,
                "Connect the headset with its Link cable.", string.Empty, NoTips);
        }

        // HeadsetConnected alone decides completeness. HeadsetStatus only picks the label
        // (PoweredOn versus anything else) and supplies the scan's own detail text.
        if (snapshot.HeadsetConnected)
        {
            return new(ReadinessStepState.Complete, snapshot.HeadsetStatus.State == UsbHeadsetState.PoweredOn ? "Powered on" : "Connected",
                snapshot.HeadsetStatus.Detail, CompleteGlyph, "Put on the headset.", string.Empty, NoTips);
        }

        // Only CheckFailed becomes Attention and shows the scan's detail. NotDetected, or any
        // other state with HeadsetConnected false, falls to Pending with glyph "2" and a fixed
        // detail.
        return snapshot.HeadsetStatus.State == UsbHeadsetState.CheckFailed
            ? new(ReadinessStepState.Attention, "Check failed", snapshot.HeadsetStatus.Detail, AttentionGlyph,
                "Check that the headset's cable is plugged in, then press Check Again.", "If this keeps happening, use Get Support.", HeadsetTips)
            : new(ReadinessStepState.Pending, "Not connected", "No headset is connected by USB.", "2",
                "Plug the headset's Link cable into this PC, then press Check Again.", "Try another USB port if the headset is not found.", HeadsetTips);
    }

    /// <summary>
    /// A confirmed link names how it was confirmed; a link lost this session shows why, until it
    /// is confirmed again.
    /// </summary>
    public static ReadinessStepViewModel BuildLinkStep(StationSnapshot snapshot, string linkInvalidationMessage)
    {
        // A confirmed link returns before the invalidation message is looked at, so a stale lost
        // message never shows on a confirmed row. Any source other than Manual reads as automatic.
        if (snapshot.LinkConfirmed)
        {
            var detail = snapshot.LinkConfirmationSource == LinkConfirmationSource.Manual
                ? "Link was confirmed from the headset."
                : "Link was detected automatically.";
            return new(ReadinessStepState.Complete, "Active", detail, CompleteGlyph,
                "Link is active.", string.Empty, NoTips);
        }

        // IsNullOrEmpty treats a null message the same as an empty one, meaning nothing was lost.
        if (!string.IsNullOrEmpty(linkInvalidationMessage))
        {
            return new(ReadinessStepState.Attention, "Lost", linkInvalidationMessage, AttentionGlyph,
                "Put on the headset and start Link again.", "Then press Confirm Link.", LinkTips);
        }

        // With the headset check off, only MetaRunning gates this case. This matches
        // BuildHeadsetStep, which reports Complete for a disabled check.
        if (!snapshot.MetaRunning || (snapshot.HeadsetCheckEnabled && !snapshot.HeadsetConnected))
        {
            return new(ReadinessStepState.Pending, "Waiting", "Link starts once Meta Link runs and the headset is connected.", "3",
                "Finish the steps above first.", string.Empty, LinkTips);
        }

        // This row is reached only when both earlier rows' conditions hold, the link is
        // unconfirmed and no loss message is pending.
        return new(ReadinessStepState.InProgress, "Waiting", "Waiting for Link to start in the headset.", InProgressGlyph,
            "Put on the headset and turn on Link.", "If Link is already active, press Confirm Link.", LinkTips);
    }
}
