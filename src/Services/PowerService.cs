using System.Diagnostics;
using System.Runtime.InteropServices;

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

/// <summary>
/// Reads the PC's power source for the cord check and the header's battery indicator, and shuts
/// the station down or restarts it for the power buttons.
/// </summary>
public sealed class PowerService
{
    private readonly FileLogger _logger;

    public PowerService(FileLogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Any failure reads as Unknown, which never blocks a start.
    /// </summary>
    public PcBatteryStatus GetBatteryStatus()
    {
        try
        {
            if (!GetSystemPowerStatus(out var status))
            {
                return new PcBatteryStatus(PcBatteryState.Unknown, null);
            }

            int? charge = status.BatteryLifePercent == 255 ? null : status.BatteryLifePercent;
            // Flag 128 is "no system battery"; 255 is "unknown status".
            if (status.BatteryFlag == 128)
            {
                return new PcBatteryStatus(PcBatteryState.NoBattery, null);
            }

            return status.ACLineStatus switch
            {
                0 => new PcBatteryStatus(PcBatteryState.OnBattery, charge),
                1 => new PcBatteryStatus(PcBatteryState.PluggedIn, charge),
                _ => new PcBatteryStatus(PcBatteryState.Unknown, charge)
            };
        }
        catch (Exception ex)
        {
            _logger.Warning($"Could not read the PC's power status: {ex.Message}");
            return new PcBatteryStatus(PcBatteryState.Unknown, null);
        }
    }

    public void Shutdown() => RunShutdown("/s /t 0");

    public void Restart() => RunShutdown("/r /t 0");

    private void RunShutdown(string arguments)
    {
        _logger.Info($"Running shutdown {arguments}.");
        Process.Start(new ProcessStartInfo("shutdown", arguments) { CreateNoWindow = true, UseShellExecute = false })?.Dispose();
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct SystemPowerStatus
    {
        public byte ACLineStatus;
        public byte BatteryFlag;
        public byte BatteryLifePercent;
        public byte SystemStatusFlag;
        public int BatteryLifeTime;
        public int BatteryFullLifeTime;
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool GetSystemPowerStatus(out SystemPowerStatus status);
}
