using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelroLix.Contracts;

namespace MelroLix.Desktop.Services;

/// Runs on the shop computer that hosts the DVR network and has Internet. The cloud has
/// no route to 192.168.x.x, so it queues RTSP clips and this process pulls them with
/// ffmpeg and uploads the result.
public sealed class RecorderAgent : IDisposable
{
    private readonly CancellationTokenSource stop = new();
    private readonly ApiClient api;
    private readonly Guid shopId;
    private DateTime lastPing = DateTime.MinValue;

    // Last known status (for the panel) and the single error worth telling the user about.
    public string? LastError { get; private set; }
    public int Uploaded { get; private set; }
    public Guid ShopId => shopId;

    private DvrConfig? dvr;
    private string? authError;

    public RecorderAgent(ApiClient api, Guid shopId)
    {
        this.api = api;
        this.shopId = shopId;
    }

    public void Start() => Task.Run(() => LoopAsync(stop.Token));

    /// <summary>
    /// This only cancels. The loop ends at its next delay or cancellation check.
    /// </summary>
    public void Dispose() => stop.Cancel();

    /// <summary>
    /// The first existing file wins, searched in this order: app folder, its ffmpeg subfolder, each
    /// PATH entry, then the two Homebrew locations. The search runs on every pass, so an ffmpeg
    /// installed while running is picked up.
    /// </summary>
    public static string? FindFfmpeg()
    {
        var name = Environment.OSVersion.Platform == PlatformID.Win32NT ? "ffmpeg.exe" : "ffmpeg";
        var candidates = new List<string> { Path.Combine(AppContext.BaseDirectory, name),
                                             Path.Combine(AppContext.BaseDirectory, "ffmpeg", name) };
        var pathDirs = (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator);
        foreach (var d in pathDirs) if (d.Length > 0) candidates.Add(Path.Combine(d, name));
        candidates.Add("/opt/homebrew/bin/ffmpeg");
        candidates.Add("/usr/local/bin/ffmpeg");
        return candidates.FirstOrDefault(File.Exists);
    }

    private async Task LoopAsync(CancellationToken ct)
    {
        await Delay(TimeSpan.FromSeconds(20), ct);
        while (!ct.IsCancellationRequested)
        {
            try { await TickAsync(ct); }
            catch (Exception e) when (!ct.IsCancellationRequested) { LastError = e.Message; }
            await Delay(TimeSpan.FromMinutes(1), ct);
        }
    }

    private static async Task Delay(TimeSpan t, CancellationToken ct)
    {
        // Cancellation ends the wait early without throwing, so the while check stops the loop.
        try { await Task.Delay(t, ct); } catch (TaskCanceledException) { }
    }

    /// One complete pass, immediately (ping + whatever is queued). Used by the settings
    /// screen so a correct password is verified and a first recording exists right away —
    /// waiting for the 20 s start-up pause left "غير متصل" on screen despite the images.
    public Task RunOnceAsync()
    {
        // Clearing lastPing forces a ping during this pass.
        lastPing = DateTime.MinValue;
        return TickAsync(stop.Token);
    }

    private async Task TickAsync(CancellationToken ct)
    {
        var ffmpeg = FindFfmpeg();
        // The config is fetched only while none is cached. It is refreshed from each jobs
        // response.
        dvr ??= await api.GetAsync<DvrConfig?>($"api/videos/dvr?shopId={shopId}");
        if (dvr == null) return;   // disabled — nothing to do until it is switched on

        // The timestamp is set before pinging, so a failed ping waits five minutes like a
        // successful one.
        if (DateTime.UtcNow - lastPing > TimeSpan.FromMinutes(5))
        {
            lastPing = DateTime.UtcNow;
            // The ping runs even without ffmpeg so that its absence is reported to the server.
            await PingAsync(ffmpeg);
        }

        if (ffmpeg == null) return;

        if (!await RecorderPull.CanReachAsync(dvr.Host, dvr.Port))
        {
            LastError = "جهاز التسجيل " + dvr.Host + " لا يرد";
            return;
        }

        var res = await api.GetAsync<ClipJobsResponse>($"api/videos/jobs?shopId={shopId}");
        // No config in the response means recording was switched off. Clearing the cache makes the
        // next pass ask again.
        if (res.Dvr == null) { dvr = null; return; }
        dvr = res.Dvr;                       // pick up changed credentials
        foreach (var job in res.Jobs)
        {
            if (ct.IsCancellationRequested) return;
            // Only an unreachable recorder stops the remaining jobs. Every other failure returns
            // true and the loop moves to the next job.
            if (!await PullAsync(ffmpeg, res.Dvr, job, ct)) break;   // unreachable: retry later
        }
    }

    private async Task PingAsync(string? ffmpeg)
    {
        if (dvr == null) return;
        bool ok = false; string? error = null;
        if (ffmpeg == null) error = "قارئ الفيديو (ffmpeg) غير موجود على كمبيوتر المحل";
        else if (!await RecorderPull.CanReachAsync(dvr.Host, dvr.Port))
            error = $"جهاز التسجيل {dvr.Host} لا يرد على المنفذ {dvr.Port}";
        else if (authError != null) error = authError;
        else ok = true;
        // Ping failures are ignored; the next ping comes on a later pass.
        try { await api.PostAsync<object>($"api/videos/ping?shopId={shopId}", new DvrPingRequest { Ok = ok, Error = error }); } catch { }
    }

    /// False when the recorder has gone away — stop for this round.
    private async Task<bool> PullAsync(string ffmpeg, DvrConfig cfg, ClipJob job, CancellationToken ct)
    {
        if (!await RecorderPull.CanReachAsync(cfg.Host, cfg.Port))
        {
            LastError = $"جهاز التسجيل {cfg.Host} لا يرد على المنفذ {cfg.Port}";
            try { await api.PostAsync<object>($"api/videos/{job.Id}/fail", new ClipFailRequest { Error = LastError }); } catch { }
            return false;
        }
        // Each job gets its own temp file, deleted in finally whatever the outcome.
        var output = Path.Combine(Path.GetTempPath(), $"melrolix-clip-{job.Id:N}.mp4");
        try
        {
            var r = await RecorderPull.PullAsync(ffmpeg, cfg, job.Channel, job.StartAt, job.EndAt,
                                                 job.Audio, job.Quality, output, null, ct);
            if (!r.Ok)
            {
                await api.PostAsync<object>($"api/videos/{job.Id}/fail", new ClipFailRequest { Error = r.Message, Unavailable = r.Gone });
                LastError = r.Message;
                // A wrong password looks exactly like 30 empty clips. Say so once, directly.
                if (r.Kind == "auth" && authError == null)
                {
                    authError = "اسم المستخدم أو كلمة مرور جهاز التسجيل خاطئة";
                    lastPing = DateTime.MinValue;   // show it straight away, not in 5 minutes
                    await PingAsync(ffmpeg);
                }
                return true;
            }
            await api.PutBytesAsync($"api/videos/{job.Id}/file", File.ReadAllBytes(output), "video/mp4");
            Uploaded++; LastError = null;
            // Ping again so the server stops showing the credential error.
            if (authError != null) { authError = null; await PingAsync(ffmpeg); }
            return true;
        }
        catch (ApiException e)
        {
            LastError = e.Message;
            try { await api.PostAsync<object>($"api/videos/{job.Id}/fail", new ClipFailRequest { Error = e.Message }); } catch { }
            return true;
        }
        finally { try { File.Delete(output); } catch { } }
    }
}
