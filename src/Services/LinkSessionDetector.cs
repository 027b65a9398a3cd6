namespace ZalroZa.Services;

/// <summary>
/// None comes first, so an unset source reads as not confirmed.
/// </summary>
public enum LinkConfirmationSource
{
    None,
    ProcessName,
    ProcessPath,
    Manual
}

/// <summary>
/// Detail names what matched, or why nothing did, for the log and the Link step.
/// </summary>
public sealed record LinkAutoDetectionResult(bool IsDetected, LinkConfirmationSource Source, string Detail);
