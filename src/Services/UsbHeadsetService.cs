namespace ZalroZa.Services;

/// <summary>
/// NotDetected comes first, so an unset state reads as no headset; CheckFailed means the scan
/// itself failed and says nothing about the headset.
/// </summary>
public enum UsbHeadsetState
{
    NotDetected,
    Detected,
    PoweredOn,
    CheckFailed
}

public sealed record UsbHeadsetStatus(UsbHeadsetState State, string Detail);
