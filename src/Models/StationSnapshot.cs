/*
 * Gathers into one positional record what a station check observed: install paths, running
 * processes, link confirmation, headset USB status and power, plus the previous state and whether
 * a launch was recently requested.
 */
using ZalroZa.Services;

namespace ZalroZa.Models;

public sealed record StationSnapshot(
    bool MetaPathExists,
    bool VrPathExists,
    bool MetaRunning,
    bool VrRunning,
    bool LinkConfirmed,
    bool AutoLinkDetectedNow,
    bool SessionLinkConfirmed,
    LinkConfirmationSource LinkConfirmationSource,
    bool LinkFallbackPromptPending,
    bool ShouldShowLinkManualPrompt,
    bool HeadsetCheckEnabled,
    UsbHeadsetStatus HeadsetStatus,
    bool HeadsetConnected,
    bool RequiresCordPower,
    StationState? PreviousState,
    bool PreviousVrRunning,
    bool LaunchRequestedRecently);
