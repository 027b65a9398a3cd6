/*
 * Dismiss the offline warning only when the network is back while it is open.
 */
namespace ZalroZa.Models;

internal static class OfflineNetworkWarningPolicy
{
    public static bool ShouldDismiss(bool networkAvailable, bool warningOpen)
    {
        return networkAvailable && warningOpen;
    }
}
