/*
 * Picks the full-refresh interval: 10 seconds in the two settled states, ready to start or session
 * live and healthy, and 3 seconds in every other state.
 */
namespace ZalroZa.Models;

internal static class StationRefreshPolicy
{
    public static readonly TimeSpan FastRefreshInterval = TimeSpan.FromMilliseconds(500);
    public static readonly TimeSpan ActiveFullRefreshInterval = TimeSpan.FromSeconds(3);
    public static readonly TimeSpan SteadyFullRefreshInterval = TimeSpan.FromSeconds(10);

    public static TimeSpan GetFullRefreshInterval(StationState state)
        => state is StationState.ReadyToStart or StationState.SessionLiveHealthy
            ? SteadyFullRefreshInterval
            : ActiveFullRefreshInterval;
}
