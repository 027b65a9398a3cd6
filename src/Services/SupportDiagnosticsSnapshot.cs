using System.Text;

namespace ZalroZa.Services;

/// <summary>
/// Sanitized support snapshot shown by the support dialog.
/// </summary>
/// <param name="SupportCode">Coarse opaque support code. Shown verbatim by the dialog.</param>
/// <param name="SupportUrl">The configured support page.</param>
/// <param name="StationId">Stable station identity.</param>
/// <param name="MachineName">PC name. Rendered only when it differs from <paramref name="StationId"/>.</param>
/// <param name="LauncherVersion">Launcher version line ("2026.6.14.7" or similar).</param>
/// <param name="Simulator">Version-check snapshot of the Simulator executable.</param>
/// <param name="MetaLink">Version-check snapshot of the Meta Link executable.</param>
public sealed record SupportDiagnosticsSnapshot(string SupportCode, string SupportUrl, string StationId,
                                                string MachineName, string LauncherVersion,
                                                ExecutableStatus Simulator, ExecutableStatus MetaLink)
{
    /// <summary>
    /// Whether the dialog renders the PC name line. Hidden when it equals the StationId
    /// (case-insensitive).
    /// </summary>
    public bool ShowMachineName => !MachineName.Equals(StationId, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Multi-line plain-text summary for the clipboard: support code + station + optional PC name +
    /// support URL + launcher / per-EXE version, plus the path when the file is missing.
    /// </summary>
    public string ToClipboardText()
    {
        // Each line pads its label to one column so the copied values line up.
        var builder = new StringBuilder();
        builder.AppendLine($"Support code:     {SupportCode}");
        builder.AppendLine($"Station:          {StationId}");
        // The case-insensitive rule matches the dialog, so the clipboard and the screen show the
        // same lines.
        if (ShowMachineName)
            builder.AppendLine($"PC name:          {MachineName}");
        builder.AppendLine($"Support URL:      {SupportUrl}");
        // A blank line separates the identity block from the version block in the copied text.
        builder.AppendLine();
        builder.AppendLine($"Launcher:         {LauncherVersion}");
        builder.AppendLine($"Simulator:        {Simulator.VersionText}");
        // The path is added only when the file is missing, so a healthy install copies just the
        // version line.
        if (!Simulator.FileExists)
            builder.AppendLine($"Simulator path:   {Simulator.PathText}");
        builder.AppendLine($"Meta Link:        {MetaLink.VersionText}");
        if (!MetaLink.FileExists)
            builder.AppendLine($"Meta Link path:   {MetaLink.PathText}");
        // TrimEnd drops the line break left by the last AppendLine, so the pasted text does not
        // end with an empty line.
        return builder.ToString().TrimEnd();
    }
}

/// <summary>
/// Per-EXE version + presence snapshot for the support dialog.
/// </summary>
public sealed record ExecutableStatus(string DisplayName, string VersionText, string PathText, bool FileExists);
