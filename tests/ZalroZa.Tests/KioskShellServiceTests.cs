/*
 * Tests KioskShellService against MemoryRegistry, an in-memory IRegistryValueStore keyed by subkey
 * and value name joined with a backslash, so a test can read or plant the Shell value directly.
 * One test walks the value through missing, launcher, quoted launcher, explorer and a custom
 * command. The other checks that bad launcher paths throw and leave the stored value as it was.
 */
using ZalroZa.Models;
using ZalroZa.Services;

namespace ZalroZa.Tests;

public sealed class KioskShellServiceTests
{
    /// <summary>
    /// Like RegistryValueStore, writing null removes the entry and reading a missing entry gives
    /// null.
    /// </summary>
    private sealed class MemoryRegistry : IRegistryValueStore
    {
        public Dictionary<string, string> Values { get; } = new();

        public string? ReadCurrentUserString(string subKey, string valueName)
            => Values.TryGetValue($@"{subKey}\{valueName}", out var value) ? value : null;

        public void WriteCurrentUserString(string subKey, string valueName, string? value)
        {
            if (value is null)
                Values.Remove($@"{subKey}\{valueName}");
            else
                Values[$@"{subKey}\{valueName}"] = value;
        }
    }

    /// <summary>
    /// This builds the same key format MemoryRegistry uses, so tests can read and set the Shell
    /// value.
    /// </summary>
    private const string ShellKey = KioskShellService.WinlogonSubKey + @"\" + KioskShellService.ShellValueName;

    [Fact]
    public void EnableThenRestoreMovesTheShellBetweenLauncherAndExplorer()
    {
        using var temp = new TempDirectory();
        var launcher = temp.File("ZalroZa.exe");
        var registry = new MemoryRegistry();
        var service = new KioskShellService(registry);

        Assert.Equal(KioskShellMode.Missing, service.GetStatus(launcher).Mode);

        var enabled = service.SetLauncherShell(launcher, "test");
        // With nothing stored before, PreviousValue comes back as an empty string rather than
        // null.
        Assert.Equal(string.Empty, enabled.PreviousValue);
        Assert.True(service.GetStatus(launcher).IsLauncherShell);

        // A quoted launcher path still counts as the launcher shell.
        registry.Values[ShellKey] = $"\"{launcher}\"";
        Assert.True(service.GetStatus(launcher).IsLauncherShell);

        var restored = service.RestoreExplorerShell("test");
        Assert.Equal($"\"{launcher}\"", restored.PreviousValue);
        Assert.True(service.GetStatus(launcher).IsExplorerShell);

        // A command that is neither the launcher nor explorer reads as Custom.
        registry.Values[ShellKey] = "custom.exe --flag";
        Assert.Equal(KioskShellMode.Custom, service.GetStatus(launcher).Mode);
    }

    [Fact]
    public void AnInvalidLauncherPathThrowsAndLeavesTheValueUnchanged()
    {
        using var temp = new TempDirectory();
        var registry = new MemoryRegistry();
        registry.Values[ShellKey] = "explorer.exe";
        var service = new KioskShellService(registry);

        // A missing file throws FileNotFoundException. An existing non-exe file and a blank path
        // each throw InvalidOperationException.
        Assert.Throws<FileNotFoundException>(() => service.SetLauncherShell(Path.Combine(temp.Path, "missing.exe")));
        Assert.Throws<InvalidOperationException>(() => service.SetLauncherShell(temp.File("launcher.txt")));
        Assert.Throws<InvalidOperationException>(() => service.SetLauncherShell(" "));
        Assert.False(KioskShellService.IsLauncherPathValid(Path.Combine(temp.Path, "missing.exe")));
        // The original value survives all three failed calls.
        Assert.Equal("explorer.exe", registry.Values[ShellKey]);
    }
}
