using Microsoft.Win32;

namespace ZalroZa.Services;

/// <summary>
/// The real current-user registry; writing null deletes the value instead of storing an empty
/// string.
/// </summary>
public sealed class RegistryValueStore : IRegistryValueStore
{
    public string? ReadCurrentUserString(string subKey, string valueName)
    {
        using var key = Registry.CurrentUser.OpenSubKey(subKey, writable: false);
        return key?.GetValue(valueName) as string;
    }

    public void WriteCurrentUserString(string subKey, string valueName, string? value)
    {
        using var key = Registry.CurrentUser.CreateSubKey(subKey, writable: true);
        if (value is null)
        {
            key.DeleteValue(valueName, throwOnMissingValue: false);
            return;
        }

        key.SetValue(valueName, value, RegistryValueKind.String);
    }
}
