using ZalroZa.Services;

namespace ZalroZa.Models;

/// <summary>
/// The outcome of one refresh. InvalidationMessage is empty unless a confirmed link was lost on
/// this refresh.
/// </summary>
public sealed record LinkConfirmationDecision(
    LinkConfirmationRuntimeState State,
    bool LinkConfirmed,
    bool FallbackPromptPending,
    bool ShouldShowManualPrompt,
    string InvalidationMessage);

/// <summary>
/// Keeps the session's Link confirmation. Automatic detection confirms by itself; when it sees
/// nothing, the student is asked by hand once the fallback delay has passed, and only once per
/// session. A failed USB scan says nothing about the headset, so it never drops the link.
/// </summary>
internal static class LinkConfirmationPolicy
{
    public static LinkConfirmationDecision Evaluate(
        LinkConfirmationRuntimeState state,
        LinkConfirmationInputs inputs,
        TimeSpan fallbackPromptDelay)
    {
        if (!inputs.MetaRunning || inputs.HeadsetState == UsbHeadsetState.NotDetected)
        {
            var message = !state.SessionLinkConfirmed
                ? string.Empty
                : !inputs.MetaRunning
                    ? "Link was lost because Meta Link closed."
                    : "Link was lost because the headset was unplugged.";
            return new LinkConfirmationDecision(new LinkConfirmationRuntimeState(), false, false, false, message);
        }

        if (inputs.AutoLinkDetectedNow)
        {
            var confirmed = state with
            {
                SessionLinkConfirmed = true,
                ConfirmationSource = inputs.AutoDetectionSource,
                FallbackPromptStartedAtUtc = null
            };
            return new LinkConfirmationDecision(confirmed, true, false, false, string.Empty);
        }

        if (state.SessionLinkConfirmed && state.ConfirmationSource == LinkConfirmationSource.Manual)
        {
            return new LinkConfirmationDecision(state, true, false, false, string.Empty);
        }

        var invalidationMessage = string.Empty;
        if (state.SessionLinkConfirmed)
        {
            invalidationMessage = "Link is no longer detected. Put on the headset and check that Link is active.";
            state = state with
            {
                SessionLinkConfirmed = false,
                ConfirmationSource = LinkConfirmationSource.None
            };
        }

        // The fallback timer runs from the first unconfirmed refresh, including the one that just
        // lost an automatic confirmation.
        var startedAt = state.FallbackPromptStartedAtUtc ?? inputs.NowUtc;
        state = state with { FallbackPromptStartedAtUtc = startedAt };
        var pending = inputs.NowUtc - startedAt < fallbackPromptDelay;
        return new LinkConfirmationDecision(
            state,
            false,
            pending,
            !pending && !state.ManualPromptShownForCurrentSession,
            invalidationMessage);
    }

    public static LinkConfirmationRuntimeState ConfirmManually(LinkConfirmationRuntimeState state)
        => state with
        {
            SessionLinkConfirmed = true,
            ConfirmationSource = LinkConfirmationSource.Manual,
            FallbackPromptStartedAtUtc = null
        };

    public static LinkConfirmationRuntimeState MarkManualPromptShown(LinkConfirmationRuntimeState state)
        => state with { ManualPromptShownForCurrentSession = true };
}
