/*
 * Persists kiosk setup progress as an indented JSON file in a directory fixed at construction, and
 * reads it back. Reading falls back to an empty state when the file is missing, unreadable or
 * deserializes to null. Each Mark method loads the current state, sets one field with the given
 * time or the current UTC time, saves the copy and returns it.
 */
using System.Text.Json;
using ZalroZa.Models;

namespace ZalroZa.Services;

public sealed class KioskSetupStateService
{
    public const string DefaultStateDirectory = @"C:\AlnoTro\Data";
    public const string StateFileName = "kiosk-setup-state.json";

    private readonly string _stateDirectory;
    private readonly FileLogger? _logger;

    public KioskSetupStateService(string? stateDirectory = null, FileLogger? logger = null)
    {
        // A relative directory is resolved against the working directory once, here, so later
        // working-directory changes don't move the file.
        _stateDirectory = Path.GetFullPath(stateDirectory ?? DefaultStateDirectory);
        _logger = logger;
    }

    public KioskSetupState Load()
    {
        var path = GetStatePath();
        if (!File.Exists(path))
        {
            return KioskSetupState.Empty;
        }

        try
        {
            var json = File.ReadAllText(path);
            // Property names match in any casing; a JSON literal null yields null and also falls
            // back to Empty.
            return JsonSerializer.Deserialize<KioskSetupState>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) ?? KioskSetupState.Empty;
        }
        catch (Exception exception)
        {
            // Read and parse failures are logged, when a logger exists, and swallowed, so a
            // corrupt file behaves like a missing one until the next Save overwrites it.
            _logger?.Warning($"Could not read kiosk setup state: {exception.Message}");
            return KioskSetupState.Empty;
        }
    }

    public void Save(KioskSetupState state)
    {
        // Save catches nothing, so write failures reach the caller; creating an existing directory
        // does nothing.
        Directory.CreateDirectory(_stateDirectory);
        var json = JsonSerializer.Serialize(state, new JsonSerializerOptions { WriteIndented = true });
        File.WriteAllText(GetStatePath(), json);
    }

    public KioskSetupState MarkFirstRunPromptDismissed(DateTimeOffset? nowUtc = null)
    {
        // Reloading from disk keeps fields set by earlier Mark calls; if Load fell back to Empty,
        // the saved file holds only this call's fields.
        var updated = Load() with
        {
            FirstRunPromptDismissed = true,
            FirstRunPromptDismissedAtUtc = nowUtc ?? DateTimeOffset.UtcNow
        };
        Save(updated);
        return updated;
    }

    public KioskSetupState MarkKioskEnabled(DateTimeOffset? nowUtc = null)
    {
        var updated = Load() with
        {
            KioskEnabledAtUtc = nowUtc ?? DateTimeOffset.UtcNow
        };
        Save(updated);
        return updated;
    }

    public KioskSetupState MarkExplorerRestored(DateTimeOffset? nowUtc = null)
    {
        var updated = Load() with
        {
            ExplorerRestoredAtUtc = nowUtc ?? DateTimeOffset.UtcNow
        };
        Save(updated);
        return updated;
    }

    private string GetStatePath()
    {
        return Path.Combine(_stateDirectory, StateFileName);
    }
}
