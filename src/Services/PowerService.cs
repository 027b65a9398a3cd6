namespace ZalroZa.Services;

/// <summary>
/// Unknown comes first, so a failed reading never asks for the cord.
/// </summary>
public enum PcBatteryState
{
    Unknown,
    NoBattery,
    PluggedIn,
    OnBattery
}

/// <summary>
/// ChargePercent is null when Windows does not report it.
/// </summary>
public sealed record PcBatteryStatus(PcBatteryState State, int? ChargePercent);
