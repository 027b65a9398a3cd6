namespace ZalroZa.Models;

/// <summary>
/// The simulator's published release; a blank Sha256 means the download is not verified.
/// </summary>
public sealed record SimulatorUpdateManifest
{
    public string Version { get; init; } = string.Empty;
    public string InstallerUrl { get; init; } = string.Empty;
    public string Sha256 { get; init; } = string.Empty;
}
