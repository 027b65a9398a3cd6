/*
 * Tests the support snapshot text that BuildSnapshot returns. The simulator version comes from a
 * version.json file in the simulator executable's folder, and a path line appears only for a file
 * that is missing. Blank values get readable placeholder text, and the PC name line is dropped
 * when it repeats the station id.
 */
using ZalroZa.Models;
using ZalroZa.Services;

namespace ZalroZa.Tests;

public sealed class SupportDiagnosticsServiceTests
{
    [Fact]
    public void TheSnapshotShowsSidecarVersionsAndOnlyTheMissingPaths()
    {
        using var temp = new TempDirectory();
        var simulator = temp.File("VR X-Ray Simulator.exe");
        // version.json sits in the simulator executable's folder, which is where the version shown
        // at 149 comes from.
        temp.File("version.json", "{ \"version\": \"4.2.0\" }");
        var config = new LauncherConfig
        {
            VrSimPath = simulator,
            MetaLinkPath = Path.Combine(temp.Path, "missing", "client.exe")
        };

        var text = new SupportDiagnosticsService().BuildSnapshot(config, "E-LINK", "Station 7").ToClipboardText();

        Assert.Contains("Support code:     E-LINK", text);
        Assert.Contains("Simulator:        4.2.0", text);
        // The simulator file exists, so its path line is left out; Meta Link's file is missing, so
        // its path is shown.
        Assert.DoesNotContain("Simulator path:", text);
        Assert.Contains("Meta Link:        Not found", text);
        Assert.Contains($"Meta Link path:   {config.MetaLinkPath}", text);
        Assert.Contains($"PC name:          {Environment.MachineName}", text);
    }

    [Fact]
    public void ThePcNameLineIsHiddenWhenItIsTheStationIdAndBlanksGetReadableText()
    {
        // The station id is the machine name in lower case, so hiding the PC name needs a
        // case-insensitive match; whitespace counts as no support URL.
        var snapshot = new SupportDiagnosticsService().BuildSnapshot(
            new LauncherConfig { SupportUrl = " " },
            "",
            Environment.MachineName.ToLowerInvariant());
        var text = snapshot.ToClipboardText();

        Assert.DoesNotContain("PC name:", text);
        Assert.Contains("No support code is active right now.", text);
        Assert.Contains("No support page is configured.", text);
        Assert.Contains("Simulator:        Not configured", text);
    }
}
