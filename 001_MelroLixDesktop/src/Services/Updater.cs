using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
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
    /// <summary>Hex SHA-256 of the installer; the download is checked against it.</summary>
    public string Sha256 { get; set; } = "";
    public List<UpdateRelease> Releases { get; set; } = new();
}

public enum UpdateStage { Ready, Downloading, Downloaded, Failed, Done }

/// <summary>
/// Asks the program's server for a newer version. Check and Fetch never throw: they run from
/// window events, and a server without updates simply has none. The installer of a version is
/// at api/updates/package/{version}.
/// </summary>
public static class Updater
{
    /// <summary>The release log, on the program's own server.</summary>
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

    /// <summary>Downloads the manifest's installer into the temp folder, reporting bytes done and
    /// total, and returns its path. A missing or damaged file throws InvalidOperationException
    /// with a message for the user; cancelling throws OperationCanceledException.</summary>
    public static async Task<string> DownloadAsync(string server, UpdateManifest manifest,
        IProgress<(long Done, long Total)> progress, CancellationToken ct)
    {
        using var http = new HttpClient { BaseAddress = new Uri(server.TrimEnd('/') + "/"), Timeout = Timeout.InfiniteTimeSpan };
        using var res = await http.GetAsync("api/updates/package/" + Uri.EscapeDataString(manifest.Version),
            HttpCompletionOption.ResponseHeadersRead, ct);
        if (!res.IsSuccessStatusCode) throw new InvalidOperationException("ملف الإصدار " + manifest.Version + " غير متوفّر على الخادم.");
        var total = res.Content.Headers.ContentLength ?? manifest.Size;
        var file = Path.Combine(Path.GetTempPath(), $"MelroLix-{manifest.Version}-setup.exe");
        try
        {
            using var sha = System.Security.Cryptography.IncrementalHash.CreateHash(System.Security.Cryptography.HashAlgorithmName.SHA256);
            await using (var src = await res.Content.ReadAsStreamAsync(ct))
            await using (var dst = File.Create(file))
            {
                var buffer = new byte[81920];
                long done = 0;
                int n;
                while ((n = await src.ReadAsync(buffer, ct)) > 0)
                {
                    await dst.WriteAsync(buffer.AsMemory(0, n), ct);
                    sha.AppendData(buffer, 0, n);
                    progress.Report((done += n, total));
                }
            }
            if (manifest.Sha256.Length > 0 && !Convert.ToHexString(sha.GetHashAndReset()).Equals(manifest.Sha256, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("الملف المنزّل تالف. أعد المحاولة.");
            return file;
        }
        catch
        {
            try { File.Delete(file); } catch { }
            throw;
        }
    }

    /// <summary>Runs the downloaded installer; the caller then closes the program so it can replace it.</summary>
    public static void StartInstaller(string file)
    {
        if (!File.Exists(file)) throw new InvalidOperationException("ملف التثبيت غير موجود.");
        Process.Start(new ProcessStartInfo(file) { UseShellExecute = true })?.Dispose();
    }

    private static bool IsNewer(string version) =>
        System.Version.TryParse(version, out var v) && v > Current;
}
