using System.Security.Cryptography;
using System.Text;

namespace ZalroZa.Services;

/// <summary>
/// Checks the admin PIN against the configured hash: the hex SHA-256 of the PIN's UTF-8 bytes, so
/// the PIN itself is never stored.
/// </summary>
public sealed class PinAuthService
{
    private readonly FileLogger _logger;

    public PinAuthService(FileLogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// A blank or malformed hash refuses every PIN, so a broken config never opens the admin
    /// actions.
    /// </summary>
    public bool VerifyPin(string pin, string pinHash)
    {
        if (string.IsNullOrWhiteSpace(pinHash))
        {
            _logger.Warning("Admin PIN check refused: no PIN hash is configured.");
            return false;
        }

        byte[] expected;
        try
        {
            expected = Convert.FromHexString(pinHash.Trim());
        }
        catch (FormatException)
        {
            expected = Array.Empty<byte>();
        }

        if (expected.Length != SHA256.HashSizeInBytes)
        {
            _logger.Warning("Admin PIN check refused: the configured PIN hash is not a hex SHA-256 value.");
            return false;
        }

        var actual = SHA256.HashData(Encoding.UTF8.GetBytes(pin ?? string.Empty));
        return CryptographicOperations.FixedTimeEquals(actual, expected);
    }
}
