namespace ZalroZa.Models;

public sealed record TroubleshootingTip(string Title, string Body);

/// <summary>
/// Display data for one readiness step; Tips may be empty when there is no advice.
/// </summary>
public sealed record ReadinessStepViewModel(
    ReadinessStepState State,
    string ChipText,
    string Detail,
    string Glyph,
    string InstructionText,
    string RecoveryText,
    IReadOnlyList<TroubleshootingTip> Tips);

/// <summary>
/// Every screen the station can show, named after what the student has to do or wait for.
/// </summary>
public enum StationState
{
    MetaLinkMissing,
    SimulatorMissing,
    SessionLinkLost,
    RestartRequired,
    SessionLiveHealthy,
    Launching,
    MetaLinkNotRunning,
    HeadsetNotConnected,
    WaitingForLink,
    CordPowerRequired,
    ReadyToStart
}

/// <summary>
/// One value per badge brush pair, so a state's colour follows from its severity alone.
/// </summary>
public enum StationSeverity
{
    Success,
    Info,
    Warning,
    Error
}

public enum ReadinessStepState
{
    Complete,
    InProgress,
    Pending,
    Attention
}
