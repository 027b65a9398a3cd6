namespace ZalroZa.Models;

/// <summary>
/// What the station's one big button does; None hides it.
/// </summary>
public enum ContextualActionKind
{
    None,
    StartMetaLink,
    ConfirmLink,
    StartTraining,
    RestartTraining,
    CheckAgain,
    GetSupport,
    InstallSimulatorUpdate
}

/// <summary>
/// The button's caption and glyph for each action, and the busy caption shown while an action
/// that runs work is under way. Actions that only open a dialog show no busy state.
/// </summary>
internal static class ContextualActionFeedback
{
    public static bool CanShowBusyState(ContextualActionKind action)
        => action is ContextualActionKind.StartMetaLink
            or ContextualActionKind.StartTraining
            or ContextualActionKind.RestartTraining
            or ContextualActionKind.CheckAgain
            or ContextualActionKind.InstallSimulatorUpdate;

    public static string GetBusyLabel(ContextualActionKind action) => action switch
    {
        ContextualActionKind.StartMetaLink => "Starting Meta Link...",
        ContextualActionKind.StartTraining => "Starting training...",
        ContextualActionKind.RestartTraining => "Restarting training...",
        ContextualActionKind.CheckAgain => "Checking...",
        ContextualActionKind.InstallSimulatorUpdate => "Installing simulator...",
        _ => string.Empty
    };

    public static string GetLabel(ContextualActionKind action) => action switch
    {
        ContextualActionKind.StartMetaLink => "Start Meta Link",
        ContextualActionKind.ConfirmLink => "Confirm Link",
        ContextualActionKind.StartTraining => "Start Training",
        ContextualActionKind.RestartTraining => "Restart Training",
        ContextualActionKind.CheckAgain => "Check Again",
        ContextualActionKind.GetSupport => "Get Support",
        ContextualActionKind.InstallSimulatorUpdate => "Install Simulator Update",
        _ => string.Empty
    };

    public static string GetGlyph(ContextualActionKind action) => action switch
    {
        ContextualActionKind.StartMetaLink or ContextualActionKind.StartTraining => "▶",
        ContextualActionKind.ConfirmLink => "🔗",
        ContextualActionKind.RestartTraining or ContextualActionKind.CheckAgain => "↻",
        ContextualActionKind.GetSupport => "?",
        ContextualActionKind.InstallSimulatorUpdate => "⬇",
        _ => string.Empty
    };
}
