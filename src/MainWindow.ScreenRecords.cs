/*
 * Declares two private immutable records nested in the main window. One bundles the support code,
 * texts, severity, status colour and header text for a station state. The other gathers network,
 * battery, action, state, step and chip values into one comparable value.
 */
using System;
using System.Windows;
using ZalroZa.Models;
using ZalroZa.Services;

namespace ZalroZa;

public partial class MainWindow : Window
{
    /// <summary>
    /// A positional record, so fields bind in constructor argument order, and reordering these
    /// string parameters silently swaps values at every positional construction.
    /// </summary>
    private sealed record StateDefinition(
        string SupportCode,
        string Headline,
        string Detail,
        string RecoveryInstruction,
        string RecommendedActionLabel,
        string SupportDescription,
        StationSeverity Severity,
        string SystemStatusText,
        string SystemStatusColorHex,
        string HeaderMetaText);

    /// <summary>
    /// Records compare by value, so two instances are equal only when all 26 members match under
    /// each member type's own Equals, including the refresh interval; any member added here also
    /// joins that comparison.
    /// </summary>
    private sealed record StationUiRefreshFingerprint(
        bool NetworkAvailable,
        PcBatteryStatus PcBatteryStatus,
        string LinkInvalidationMessage,
        bool ContextualActionInProgress,
        string ContextualActionBusyText,
        StationState State,
        StationSeverity Severity,
        string Headline,
        string GuidanceText,
        string RecommendedActionLabel,
        string SupportCode,
        string SystemStatusText,
        string SystemStatusColorHex,
        string HeaderMetaText,
        string LiveWarningText,
        bool ShowLiveWarning,
        ReadinessStepFingerprint MetaStep,
        ReadinessStepFingerprint HeadsetStep,
        ReadinessStepFingerprint LinkStep,
        ContextualActionKind PrimaryAction,
        string PrimaryActionLabel,
        bool MetaChipVisible,
        bool SimulatorChipVisible,
        AppChipUiState MetaChip,
        AppChipUiState SimulatorChip,
        TimeSpan FullRefreshInterval);
}
