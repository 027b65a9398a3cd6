namespace ZalroZa.Models;

/// <summary>
/// Decides which screen the station shows from one snapshot. The order is the precedence: a
/// missing install beats a live session, a live session beats the start checklist, and the
/// checklist follows the order the student works through it.
/// </summary>
internal static class StationStatePolicy
{
    /// <summary>
    /// Two flags can pull against each other here. restartRequired only counts while the simulator
    /// runs. A link lost during a live session is an error, not the checklist's waiting state.
    /// </summary>
    public static StationState Resolve(StationSnapshot snapshot, bool restartRequired)
    {
        if (!snapshot.MetaPathExists) return StationState.MetaLinkMissing;
        if (!snapshot.VrPathExists) return StationState.SimulatorMissing;
        if (snapshot.VrRunning && !snapshot.LinkConfirmed) return StationState.SessionLinkLost;
        if (snapshot.VrRunning && restartRequired) return StationState.RestartRequired;
        if (snapshot.VrRunning) return StationState.SessionLiveHealthy;
        // This is checked before Meta Link is running, so a launch just requested shows as
        // launching rather than dropping back to the checklist.
        if (snapshot.LaunchRequestedRecently) return StationState.Launching;
        if (!snapshot.MetaRunning) return StationState.MetaLinkNotRunning;
        // With the headset check turned off, this row is skipped and an unconnected headset never
        // blocks the start.
        if (snapshot.HeadsetCheckEnabled && !snapshot.HeadsetConnected) return StationState.HeadsetNotConnected;
        if (!snapshot.LinkConfirmed) return StationState.WaitingForLink;
        if (snapshot.RequiresCordPower) return StationState.CordPowerRequired;
        return StationState.ReadyToStart;
    }

    public static StationSeverity GetSeverity(StationState state) => state switch
    {
        StationState.MetaLinkMissing or StationState.SimulatorMissing or StationState.SessionLinkLost => StationSeverity.Error,
        StationState.RestartRequired or StationState.MetaLinkNotRunning or StationState.HeadsetNotConnected
            or StationState.CordPowerRequired => StationSeverity.Warning,
        StationState.Launching or StationState.WaitingForLink => StationSeverity.Info,
        _ => StationSeverity.Success
    };

    /// <summary>
    /// SessionLiveHealthy and Launching offer no action.
    /// </summary>
    public static ContextualActionKind GetPrimaryAction(StationState state) => state switch
    {
        StationState.MetaLinkMissing or StationState.SimulatorMissing => ContextualActionKind.GetSupport,
        StationState.SessionLinkLost or StationState.WaitingForLink => ContextualActionKind.ConfirmLink,
        StationState.RestartRequired => ContextualActionKind.RestartTraining,
        StationState.MetaLinkNotRunning => ContextualActionKind.StartMetaLink,
        StationState.HeadsetNotConnected or StationState.CordPowerRequired => ContextualActionKind.CheckAgain,
        StationState.ReadyToStart => ContextualActionKind.StartTraining,
        _ => ContextualActionKind.None
    };
}
