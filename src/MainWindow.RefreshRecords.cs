/*
 * Declares the immutable record types that MainWindow's refresh code passes around: refresh
 * options with optional cached probe results, the gathered station inputs, per-app chip state, and
 * a readiness step's displayed values.
 */
using ZalroZa.Models;
using ZalroZa.Services;

namespace ZalroZa
{
    public partial class MainWindow
    {
        /// <summary>
        /// Every parameter has a default, so a bare instance requests no expensive checks, no
        /// forced apply, and carries null for each cached result.
        /// </summary>
        private sealed record WorkflowRefreshRequest(
            bool RefreshExpensiveChecks = false,
            bool ForceApply = false,
            UsbHeadsetStatus? CachedHeadsetStatus = null,
            LinkAutoDetectionResult? CachedLinkDetection = null,
            PcBatteryStatus? CachedPcBatteryStatus = null,
            bool MetaLaunchedThisSession = false);

        /// <summary>
        /// Unlike the request, the headset, link and battery values here are non-nullable.
        /// </summary>
        private sealed record StationSnapshotInputs(
            bool NetworkAvailable,
            bool MetaPathExists,
            bool VrPathExists,
            bool MetaRunning,
            bool VrRunning,
            UsbHeadsetStatus HeadsetStatus,
            LinkAutoDetectionResult AutoLinkDetection,
            PcBatteryStatus PcBatteryStatus,
            AppChipRefreshSnapshot MetaChip,
            AppChipRefreshSnapshot SimulatorChip);

        private sealed record AppChipRefreshSnapshot(
            bool IsRunning,
            bool HasWindow,
            bool HasVisibleNonMinimizedWindow,
            bool InspectionFailed);

        private sealed record AppChipUiState(
            bool IsVisible,
            bool IsEnabled,
            string ActionText,
            string ToolTip);

        /// <summary>
        /// Record equality compares all seven members, with the strings compared by content.
        /// </summary>
        private sealed record ReadinessStepFingerprint(
            ReadinessStepState State,
            string ChipText,
            string Detail,
            string Glyph,
            string InstructionText,
            string RecoveryText,
            string TipsSignature);
    }
}
