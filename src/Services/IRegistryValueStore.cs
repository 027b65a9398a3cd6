/*
 * Abstracts reading and writing named string values under current-user registry subkeys.
 */
namespace ZalroZa.Services;

public interface IRegistryValueStore
{
    string? ReadCurrentUserString(string subKey, string valueName);
    void WriteCurrentUserString(string subKey, string valueName, string? value);
}
