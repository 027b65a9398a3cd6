using System.Diagnostics;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;

namespace ZalroZa.Services;

/// <summary>
/// The download code both update services share: fetching a manifest, and fetching an installer
/// into the temp folder, checked against the manifest's SHA-256 before anything runs it.
/// </summary>
internal static class UpdateDownloader
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromMinutes(30) };

    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    public static async Task<T> GetManifestAsync<T>(string url)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        var json = await Http.GetStringAsync(url, timeout.Token);
        return JsonSerializer.Deserialize<T>(json, JsonOptions)
            ?? throw new InvalidDataException($"The update manifest at '{url}' is empty.");
    }

    /// <summary>
    /// Reports (status, detail, indeterminate, percent) as bytes arrive; the percent is known only
    /// when the server sends a length. A hash mismatch deletes the file and throws, so a damaged
    /// or altered installer is never left to run.
    /// </summary>
    public static async Task<string> DownloadInstallerAsync(
        string installerUrl,
        string? expectedSha256,
        string filePrefix,
        string version,
        Action<string, string, bool, double> report)
    {
        var uri = new Uri(installerUrl);
        var path = Path.Combine(Path.GetTempPath(), $"{filePrefix}-{version}-{Path.GetFileName(uri.LocalPath)}");
        report("Downloading installer...", installerUrl, true, 0);

        using (var response = await Http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead))
        {
            response.EnsureSuccessStatusCode();
            var length = response.Content.Headers.ContentLength;
            await using var source = await response.Content.ReadAsStreamAsync();
            await using var target = File.Create(path);
            var buffer = new byte[81920];
            long received = 0;
            long lastStep = -1;
            int read;
            while ((read = await source.ReadAsync(buffer)) > 0)
            {
                await target.WriteAsync(buffer.AsMemory(0, read));
                received += read;

                // One report per whole percent, or per megabyte without a length, so a large
                // installer does not flood the UI thread with a report for every buffer.
                var step = length is > 0 ? 100 * received / length.Value : received >> 20;
                if (step == lastStep)
                {
                    continue;
                }

                lastStep = step;
                report(
                    "Downloading installer...",
                    length is > 0 ? $"{received / 1024:N0} of {length.Value / 1024:N0} KB" : $"{received / 1024:N0} KB",
                    length is not > 0,
                    length is > 0 ? 100.0 * received / length.Value : 0);
            }
        }

        if (!string.IsNullOrWhiteSpace(expectedSha256))
        {
            report("Verifying installer...", Path.GetFileName(path), true, 100);
            string actual;
            await using (var file = File.OpenRead(path))
            {
                actual = Convert.ToHexString(await SHA256.HashDataAsync(file));
            }

            if (!string.Equals(actual, expectedSha256.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                File.Delete(path);
                throw new InvalidDataException($"The downloaded installer failed its SHA-256 check (expected {expectedSha256.Trim()}, got {actual}).");
            }
        }

        report("Download complete.", path, false, 100);
        return path;
    }

    /// <summary>
    /// Installers are started through the shell, so Windows can ask for elevation.
    /// </summary>
    public static Process StartInstaller(string path)
        => Process.Start(new ProcessStartInfo(path) { UseShellExecute = true })
            ?? throw new InvalidOperationException($"The installer '{path}' did not start.");
}
