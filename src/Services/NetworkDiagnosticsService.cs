using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using ZalroZa.Models;

namespace ZalroZa.Services;

/// <summary>
/// One check of the network dialog; the dialog lists the checks through ToString.
/// </summary>
public sealed record NetworkDiagnosticsItem(string Name, bool Passed, string Detail)
{
    public override string ToString() => $"{(Passed ? "OK" : "Problem")}  {Name}: {Detail}";
}

public sealed record NetworkDiagnosticsSnapshot(string SummaryTitle, string SummaryText, IReadOnlyList<NetworkDiagnosticsItem> Items)
{
    public string ToClipboardText()
        => new StringBuilder()
            .AppendLine(SummaryTitle)
            .AppendLine(SummaryText)
            .AppendLine()
            .AppendJoin(Environment.NewLine, Items)
            .ToString();
}

/// <summary>
/// Walks the path from this PC to the update server one hop at a time, so staff can see where the
/// connection stops: a network adapter with an address, a default gateway, a DNS answer for the
/// server's host, and a TCP connection to it.
/// </summary>
public sealed class NetworkDiagnosticsService
{
    private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(5);

    public async Task<NetworkDiagnosticsSnapshot> RunAsync(LauncherConfig config)
    {
        // Only adapters that are up and not loopback count. If none are, the adapter and gateway
        // checks both fail.
        var interfaces = NetworkInterface.GetAllNetworkInterfaces()
            .Where(adapter => adapter.OperationalStatus == OperationalStatus.Up
                && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .ToArray();

        // The adapter and gateway checks always run, even when no server address is configured.
        var items = new List<NetworkDiagnosticsItem> { CheckAdapter(interfaces), CheckGateway(interfaces) };

        if (!Uri.TryCreate(config.LauncherUpdateManifestUrl, UriKind.Absolute, out var server))
        {
            items.Add(new NetworkDiagnosticsItem("Update server", false, "No valid update server address is configured."));
        }
        else
        {
            var dns = await CheckDnsAsync(server.Host);
            items.Add(dns.Item);
            // The TCP check is only tried when DNS gave at least one address. Otherwise the DNS
            // item is the last one listed.
            if (dns.Addresses.Length > 0)
            {
                items.Add(await CheckTcpAsync(server, dns.Addresses));
            }
        }

        // The summary names the first failing check in list order, which is the nearest hop where
        // the path stops.
        var failed = items.FirstOrDefault(item => !item.Passed);
        return failed is null
            ? new NetworkDiagnosticsSnapshot("Network is working", "This station can reach the update server.", items)
            : new NetworkDiagnosticsSnapshot("Network problem found", $"{failed.Name}: {failed.Detail}", items);
    }

    private static NetworkDiagnosticsItem CheckAdapter(IReadOnlyList<NetworkInterface> interfaces)
    {
        foreach (var adapter in interfaces)
        {
            var address = adapter.GetIPProperties().UnicastAddresses
                .Select(unicast => unicast.Address)
                .FirstOrDefault(ip => !IPAddress.IsLoopback(ip) && !ip.IsIPv6LinkLocal);
            if (address is not null)
            {
                return new NetworkDiagnosticsItem("Network adapter", true, $"{adapter.Name} has address {address}.");
            }
        }

        return new NetworkDiagnosticsItem("Network adapter", false, "No connected network adapter has an address.");
    }

    private static NetworkDiagnosticsItem CheckGateway(IReadOnlyList<NetworkInterface> interfaces)
    {
        var gateway = interfaces
            .SelectMany(adapter => adapter.GetIPProperties().GatewayAddresses)
            .Select(entry => entry.Address)
            .FirstOrDefault(ip => !ip.Equals(IPAddress.Any) && !ip.Equals(IPAddress.IPv6Any));
        return gateway is null
            ? new NetworkDiagnosticsItem("Default gateway", false, "No default gateway (router) is set.")
            : new NetworkDiagnosticsItem("Default gateway", true, $"Router at {gateway}.");
    }

    private static async Task<(NetworkDiagnosticsItem Item, IPAddress[] Addresses)> CheckDnsAsync(string host)
    {
        try
        {
            var addresses = await Dns.GetHostAddressesAsync(host);
            // Only the first address is shown, though all are passed on to the TCP check.
            return addresses.Length == 0
                ? (new NetworkDiagnosticsItem("DNS lookup", false, $"{host} has no address."), addresses)
                : (new NetworkDiagnosticsItem("DNS lookup", true, $"{host} is {addresses[0]}."), addresses);
        }
        catch (Exception ex)
        {
            return (new NetworkDiagnosticsItem("DNS lookup", false, $"{host} could not be looked up: {ex.Message}"), Array.Empty<IPAddress>());
        }
    }

    private static async Task<NetworkDiagnosticsItem> CheckTcpAsync(Uri server, IPAddress[] addresses)
    {
        try
        {
            // Only the first resolved address is tried, so the client's address family must match
            // it.
            using var client = new TcpClient(addresses[0].AddressFamily);
            // After five seconds the connect is cancelled. The resulting exception is reported
            // below as unreachable.
            using var timeout = new CancellationTokenSource(ConnectTimeout);
            // With no port in the address, Uri gives the scheme's default, such as 443 for https.
            await client.ConnectAsync(addresses[0], server.Port, timeout.Token);
            return new NetworkDiagnosticsItem("Update server", true, $"{server.Host} answers on port {server.Port}.");
        }
        catch (Exception ex)
        {
            return new NetworkDiagnosticsItem("Update server", false, $"{server.Host} cannot be reached on port {server.Port}: {ex.Message}");
        }
    }
}
