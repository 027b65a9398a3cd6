/*
 * Requires cord power only when the status reports running on battery.
 */
using ZalroZa.Services;

namespace ZalroZa.Models;

internal static class PcPowerStartPolicy
{
    public static bool RequiresCordPower(PcBatteryStatus status)
        => status.State == PcBatteryState.OnBattery;
}
