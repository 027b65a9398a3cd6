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

/// <summary>
/// Tells whether the headset is on USB, and whether it is powered on, from the hints in the
/// config.
/// </summary>
public sealed class UsbHeadsetService
{
    private readonly FileLogger _logger;

    public UsbHeadsetService(FileLogger logger)
    {
        _logger = logger;
    }

    public UsbHeadsetStatus GetStatus(IReadOnlyList<string> hints, IReadOnlyList<string> poweredOnHints)
    {
        try
        {
            return Classify(UsbHeadsetDeviceScanner.Scan(), hints, poweredOnHints);
        }
        catch (Exception ex)
        {
            _logger.Warning($"USB headset check failed: {ex.Message}");
            return new UsbHeadsetStatus(UsbHeadsetState.CheckFailed, $"The USB check failed: {ex.Message}");
        }
    }

    /// <summary>
    /// A present device matching a hint is the headset; it is powered on when any present or
    /// enriched entry matches a powered-on hint. No present device at all, with the enrichment
    /// query failing, means the scan itself failed rather than that the headset is absent.
    /// </summary>
    internal static UsbHeadsetStatus Classify(
        UsbHeadsetQuerySnapshot snapshot,
        IReadOnlyList<string> hints,
        IReadOnlyList<string> poweredOnHints)
    {
        var headset = snapshot.PresentDevices.FirstOrDefault(device => Matches(device, hints));
        if (headset is null)
        {
            return snapshot.PresentDevices.Count == 0 && !string.IsNullOrEmpty(snapshot.CimError)
                ? new UsbHeadsetStatus(UsbHeadsetState.CheckFailed, $"No USB devices could be read: {snapshot.CimError}")
                : new UsbHeadsetStatus(UsbHeadsetState.NotDetected, "No headset is connected by USB.");
        }

        var name = string.IsNullOrEmpty(headset.FriendlyName) ? headset.InstanceId : headset.FriendlyName;
        var poweredOn = snapshot.PresentDevices.Concat(snapshot.EnrichmentDevices).Any(device => Matches(device, poweredOnHints));
        return poweredOn
            ? new UsbHeadsetStatus(UsbHeadsetState.PoweredOn, $"Headset is connected and powered on: {name}.")
            : new UsbHeadsetStatus(UsbHeadsetState.Detected, $"Headset is connected: {name}.");
    }

    private static bool Matches(UsbHeadsetDeviceEntry device, IReadOnlyList<string> hints)
        => hints.Any(hint => !string.IsNullOrWhiteSpace(hint)
            && new[] { device.InstanceId, device.FriendlyName }.Concat(device.CompatibleIds)
                .Any(id => id.Contains(hint, StringComparison.OrdinalIgnoreCase)));
}
