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
