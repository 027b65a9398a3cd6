namespace ZalroZa.Models;

/// <summary>
/// Result of applying a validated kiosk shell change.
/// </summary>
public sealed record KioskShellOperationResult(
    string? PreviousValue,
    string NewValue,
    string? Message);
