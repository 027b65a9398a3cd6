/*
 * Holds the launcher's settings as mutable properties with built-in defaults, plus two
 * all-nullable shapes for partial settings. LauncherConfig starts every string and array non-null,
 * so reading an unset field gives a default, an empty string or an empty array rather than null.
 * LauncherConfigOverrides repeats each LauncherConfig property as a nullable type, so a value that
 * was never given can be told apart from one set to false, zero or empty.
 * LauncherRuntimeConfigOverrides carries only the two install paths and the station identifier.
 */
namespace ZalroZa.Models;

public sealed class LauncherConfig
{
    public string ReleaseChannel { get; set; } = "production";
    public string VrSimPath { get; set; } = string.Empty;
    public string MetaLinkPath { get; set; } = string.Empty;
    public string SupportUrl { get; set; } = "https://support.simstation.example";
    public bool EnableLauncherAutoUpdate { get; set; } = true;
    public string LauncherUpdateManifestUrl { get; set; } = "https://storage.googleapis.com/platform-builds/x-ray-simulator/AlnoTroKiosk/production/version.json";
    public bool EnableSimulatorAutoUpdate { get; set; } = true;
    public string SimulatorUpdateManifestUrl { get; set; } = "https://update.simstation.example/simulator/version.json";
    public string MetaLinkSetupUrl { get; set; } = "https://www.meta.com/quest/setup/";
    /// <summary>
    /// Empty by default, like both install paths and StationId, so callers must treat an empty
    /// string as not configured.
    /// </summary>
    public string AdminPinHash { get; set; } = string.Empty;
    public bool EnableCustomerSetupFlow { get; set; } = true;
    public bool EnablePowerButtons { get; set; } = true;
    public bool EnableHeadsetUsbCheck { get; set; } = true;
    /// <summary>
    /// A relative default; what it resolves against depends on the reader.
    /// </summary>
    public string StepImagesPath { get; set; } = "step-images";
    public string StationId { get; set; } = string.Empty;

    public string[] HeadsetUsbHints { get; set; } = new[] { "VID_2833", "VID_2C26" };

    /// <summary>
    /// An empty array rather than null, so a loop over it simply runs zero times.
    /// </summary>
    public string[] HeadsetUsbPoweredOnHints { get; set; } = Array.Empty<string>();

    public string[] LinkAutoDetectProcessNames { get; set; } = new[] { "OculusDash" };
    /// <summary>
    /// Verbatim string, so each backslash stays literal.
    /// </summary>
    public string[] LinkAutoDetectPathHints { get; set; } = new[] { @"\Meta Horizon\Support\oculus-dash\" };
    /// <summary>
    /// Whole seconds; 15 unless changed.
    /// </summary>
    public int LinkAutoFallbackPromptDelaySeconds { get; set; } = 15;
}

/// <summary>
/// All properties are nullable and start as null.
/// </summary>
public sealed class LauncherConfigOverrides
{
    public string? ReleaseChannel { get; set; }
    public string? VrSimPath { get; set; }
    public string? MetaLinkPath { get; set; }
    public string? SupportUrl { get; set; }
    public bool? EnableLauncherAutoUpdate { get; set; }
    public string? LauncherUpdateManifestUrl { get; set; }
    public bool? EnableSimulatorAutoUpdate { get; set; }
    public string? SimulatorUpdateManifestUrl { get; set; }
    public string? MetaLinkSetupUrl { get; set; }
    public string? AdminPinHash { get; set; }
    public bool? EnableCustomerSetupFlow { get; set; }
    public bool? EnablePowerButtons { get; set; }
    public bool? EnableHeadsetUsbCheck { get; set; }
    public string? StepImagesPath { get; set; }
    public string? StationId { get; set; }
    public string[]? HeadsetUsbHints { get; set; }
    public string[]? HeadsetUsbPoweredOnHints { get; set; }
    public string[]? LinkAutoDetectProcessNames { get; set; }
    public string[]? LinkAutoDetectPathHints { get; set; }
    public int? LinkAutoFallbackPromptDelaySeconds { get; set; }
}

public sealed class LauncherRuntimeConfigOverrides
{
    public string? VrSimPath { get; set; }
    public string? MetaLinkPath { get; set; }
    public string? StationId { get; set; }
}
