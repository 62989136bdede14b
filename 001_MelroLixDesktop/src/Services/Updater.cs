using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;

namespace MelroLix.Desktop.Services;

/// <summary>One version in the server's release log.</summary>
public class UpdateRelease
{
    public string Version { get; set; } = "";
    /// <summary>yyyy-MM-dd</summary>
    public string Date { get; set; } = "";
    public List<string> Notes { get; set; } = new();
}

/// <summary>The newest version the server offers, and the release log.</summary>
public class UpdateManifest
{
    public string Version { get; set; } = "";
    public long Size { get; set; }
    /// <summary>yyyy-MM-dd</summary>
    public string Date { get; set; } = "";
    public List<UpdateRelease> Releases { get; set; } = new();
}

public enum UpdateStage { Ready, Downloading, Downloaded, Failed, Done }

/// <summary>
/// Asks the program's server for a newer version. Check and Fetch never throw: they run from
/// window events, and a server without updates simply has none. Download and install come with
/// the shell issue.
/// </summary>
public static class Updater
{
    /// <summary>The release log, on the program's own server (path to be confirmed by the shell issue).</summary>
    private const string ManifestPath = "api/updates/manifest";

    private static Version Current => typeof(Updater).Assembly.GetName().Version ?? new Version(1, 0, 0);

    /// <summary>The running version, e.g. "1.4.2".</summary>
    public static string CurrentText => Current.ToString(3);

    /// <summary>Installers are Windows programs.</summary>
    public static bool CanInstall => OperatingSystem.IsWindows();

    /// <summary>The manifest when it offers a version newer than the running one, else null.</summary>
    public static async Task<UpdateManifest?> CheckAsync(string server)
    {
        var m = await FetchAsync(server);
        return m is not null && IsNewer(m.Version) ? m : null;
    }

    /// <summary>The server's manifest, or null when there is none or it can't be read.</summary>
    public static async Task<UpdateManifest?> FetchAsync(string server)
    {
        try
        {
            using var http = new HttpClient { BaseAddress = new Uri(server.TrimEnd('/') + "/"), Timeout = TimeSpan.FromSeconds(15) };
            using var res = await http.GetAsync(ManifestPath);
            if (!res.IsSuccessStatusCode) return null;
            return await res.Content.ReadFromJsonAsync<UpdateManifest>(ApiClient.Json);
        }
        catch { return null; }
    }

    /// <summary>The releases newer than the running version, newest first as in the manifest.</summary>
    public static List<UpdateRelease> NewReleases(UpdateManifest manifest) =>
        manifest.Releases.Where(r => IsNewer(r.Version)).ToList();

    public static Task<string> DownloadAsync(string server, UpdateManifest manifest,
        IProgress<(long Done, long Total)> progress, CancellationToken ct) => throw new NotImplementedException();

    public static void StartInstaller(string file) => throw new NotImplementedException();

    private static bool IsNewer(string version) =>
        System.Version.TryParse(version, out var v) && v > Current;
}
