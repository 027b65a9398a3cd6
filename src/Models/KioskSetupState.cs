using System;

namespace ZalroZa.Models;

/// <summary>
/// Local, non-secret setup state used to avoid re-prompting after the first-run wizard.
/// </summary>
public sealed record KioskSetupState(
    bool FirstRunPromptDismissed,
    DateTimeOffset? FirstRunPromptDismissedAtUtc,
    DateTimeOffset? KioskEnabledAtUtc,
    DateTimeOffset? ExplorerRestoredAtUtc)
{
    /// <summary>
    /// Starting point before any wizard run: the prompt is not dismissed and no timestamps are set,
    /// so the first-run prompt will show.
    /// </summary>
    public static KioskSetupState Empty { get; } = new(
        FirstRunPromptDismissed: false,
        FirstRunPromptDismissedAtUtc: null,
        KioskEnabledAtUtc: null,
        ExplorerRestoredAtUtc: null);
}
