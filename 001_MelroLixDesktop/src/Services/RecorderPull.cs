using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MelroLix.Contracts;

namespace MelroLix.Desktop.Services;

/// <summary>The recorder's RTSP side.</summary>
public static class Rtsp
{
    /// <summary>Recorders keep Algerian time (UTC+1, no summer time).</summary>
    public static readonly TimeSpan RecorderOffset = TimeSpan.FromHours(1);

    /// <summary>
    /// The channel's address on the recorder: its recording between from and to (in the recorder's own clock) when
    /// given, else the live picture. Hikvision: /Streaming/tracks/{ch}01?starttime=...; Dahua: /cam/playback?channel=;
    /// a plain RTSP recorder has only its live /ch{ch}.
    /// </summary>
    public static string Url(DvrConfig cfg, int channel, DateTime? from = null, DateTime? to = null)
    {
        var root = $"rtsp://{Uri.EscapeDataString(cfg.User)}:{Uri.EscapeDataString(cfg.Password)}@{cfg.Host}:{cfg.Port}";
        string T(DateTime t, string f) => t.ToString(f, CultureInfo.InvariantCulture);
        return (cfg.Brand, from, to) switch
        {
            ("hikvision", { } f, { } t) => $"{root}/Streaming/tracks/{channel}01?starttime={T(f, "yyyyMMdd'T'HHmmss'Z'")}&endtime={T(t, "yyyyMMdd'T'HHmmss'Z'")}",
            ("hikvision", _, _) => $"{root}/Streaming/Channels/{channel}01",
            ("dahua", { } f, { } t) => $"{root}/cam/playback?channel={channel}&subtype=0&starttime={T(f, "yyyy_MM_dd_HH_mm_ss")}&endtime={T(t, "yyyy_MM_dd_HH_mm_ss")}",
            ("dahua", _, _) => $"{root}/cam/realmonitor?channel={channel}&subtype=0",
            _ => $"{root}/ch{channel}",
        };
    }

    /// <summary>A moment as the recorder's clock shows it: Algerian time moved by the recorder's offset.</summary>
    public static DateTime RecorderTime(DvrConfig cfg, DateTimeOffset t) =>
        t.ToOffset(RecorderOffset).AddMinutes(cfg.TimeOffsetMinutes).DateTime;
}

/// <summary>
/// Pulls clips from the shop's recorder with ffmpeg and checks the connection to it.
/// </summary>
public static class RecorderPull
{
    public sealed class PullResult
    {
        public bool Ok { get; set; }
        /// <summary>"auth", "notfound", "empty" or another failure.</summary>
        public string Kind { get; set; } = "";
        public string Message { get; set; } = "";
        /// <summary>The recording no longer exists on the recorder.</summary>
        public bool Gone { get; set; }
        public long Bytes { get; set; }
    }

    public sealed class CheckStep
    {
        public string Title { get; set; } = "";
        public string Text { get; set; } = "";
        /// <summary>ok / warn / bad / skip</summary>
        public string State { get; set; } = "";
    }

    public sealed class CheckResult
    {
        public bool Ok { get; set; }
        public string? Error { get; set; }
        /// <summary>Minutes the recorder's clock is off, when it is.</summary>
        public int? SuggestedOffset { get; set; }
        /// <summary>An image file taken from the camera.</summary>
        public string? SnapshotPath { get; set; }
        public List<CheckStep> Steps { get; set; } = new();
        public TimeSpan Took { get; set; }
        public DateTime? RecorderClock { get; set; }
        public DateTime PcClock { get; set; }
    }

    /// <summary>Now in the recorders' time zone; its Date is of unspecified kind.</summary>
    public static DateTimeOffset AlgeriaNow() => DateTimeOffset.UtcNow.ToOffset(Rtsp.RecorderOffset);

    /// <summary>True when a TCP connection to the recorder opens within a few seconds.</summary>
    public static async Task<bool> CanReachAsync(string host, int port)
    {
        try
        {
            using var tcp = new TcpClient();
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(4));
            await tcp.ConnectAsync(host, port, cts.Token);
            return true;
        }
        catch { return false; }
    }

    /// <summary>
    /// Pulls the channel's recording between startAt and endAt into an mp4 at outputPath with ffmpeg, scaled down to
    /// the quality's height, reporting progress (0..1) from ffmpeg's progress lines. A refused password gives Kind
    /// "auth", a recording the recorder doesn't have "notfound", no picture at all "empty".
    /// </summary>
    public static async Task<PullResult> PullAsync(string ffmpeg, DvrConfig cfg, int channel,
        DateTimeOffset startAt, DateTimeOffset endAt, bool audio, string quality, string outputPath,
        Action<double>? progress, CancellationToken ct)
    {
        var seconds = Math.Max(1, (endAt - startAt).TotalSeconds);
        var height = int.TryParse(quality.TrimEnd('p', 'P'), out var h) ? h : 480;
        var args = new List<string>
        {
            "-hide_banner", "-nostdin", "-y", "-loglevel", "error", "-nostats", "-progress", "pipe:1",
            "-rtsp_transport", "tcp", "-timeout", "10000000",
            "-i", Rtsp.Url(cfg, channel, Rtsp.RecorderTime(cfg, startAt), Rtsp.RecorderTime(cfg, endAt)),
            "-t", seconds.ToString("0.###", CultureInfo.InvariantCulture),
            // About 6 MB for five minutes at 480p, 12 MB at 720p, whatever the picture.
            "-vf", $"scale=-2:'min({height},ih)'", "-c:v", "libx264", "-preset", "veryfast", "-crf", "28",
            "-maxrate", $"{height / 3}k", "-bufsize", $"{height * 2 / 3}k",
        };
        args.AddRange(audio ? new[] { "-c:a", "aac", "-b:a", "64k" } : new[] { "-an" });
        args.AddRange(new[] { "-movflags", "+faststart", "-f", "mp4", outputPath });
        try { File.Delete(outputPath); } catch { }

        var run = await RunAsync(ffmpeg, args, TimeSpan.FromSeconds(seconds + 60), line =>
        {
            if (progress != null && line.StartsWith("out_time_us=") && long.TryParse(line[12..], out var us))
                progress(Math.Clamp(us / 1e6 / seconds, 0, 1));
        }, ct);
        long bytes = File.Exists(outputPath) ? new FileInfo(outputPath).Length : 0;
        if (ct.IsCancellationRequested) return new PullResult { Kind = "cancelled", Message = "أُوقف السحب." };
        if (run.Code == 0 && bytes > 0) { progress?.Invoke(1); return new PullResult { Ok = true, Kind = "ok", Bytes = bytes }; }
        return Failure(run, cfg, bytes);
    }

    private static PullResult Failure((int Code, string Err) run, DvrConfig cfg, long bytes)
    {
        var e = run.Err;
        if (e.Contains("401")) return new() { Kind = "auth", Message = "اسم المستخدم أو كلمة مرور جهاز التسجيل خاطئة (رفض الجهاز الدخول)." };
        if (e.Contains("404")) return new() { Kind = "notfound", Gone = true, Message = "لا يوجد تسجيل لهذه الكاميرا في هذا الوقت على جهاز التسجيل." };
        if (e.Contains("Connection refused")) return new() { Kind = "connect", Message = $"جهاز التسجيل {cfg.Host} يرفض الاتصال على المنفذ {cfg.Port}." };
        if (run.Code == -1) return new() { Kind = "timeout", Message = $"جهاز التسجيل {cfg.Host} لا يرد (انتهت المهلة)." };
        if (bytes == 0 || e.Contains("does not contain any stream") || e.Contains("Output file is empty") || e.Length == 0)
            return new() { Kind = "empty", Gone = true, Message = "لا يوجد تسجيل في هذه المدة: لم يصل من الجهاز أي صورة." };
        return new() { Kind = "ffmpeg", Message = "تعذّر السحب: " + e.Trim().Split('\n').Last() };
    }

    /// <summary>Runs ffmpeg with that argument list; stdout lines go to onLine, stderr is kept. Code -1: killed (time
    /// or cancel).</summary>
    private static async Task<(int Code, string Err)> RunAsync(string ffmpeg, List<string> args, TimeSpan limit,
        Action<string>? onLine, CancellationToken ct)
    {
        var psi = new ProcessStartInfo(ffmpeg) { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        foreach (var a in args) psi.ArgumentList.Add(a);
        using var p = new Process { StartInfo = psi };
        var err = new StringBuilder();
        p.OutputDataReceived += (_, e) => { if (e.Data != null) onLine?.Invoke(e.Data); };
        p.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (err) err.AppendLine(e.Data); };
        p.Start();
        p.BeginOutputReadLine();
        p.BeginErrorReadLine();
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        cts.CancelAfter(limit);
        try { await p.WaitForExitAsync(cts.Token); }
        catch (OperationCanceledException)
        {
            try { p.Kill(true); } catch { }
            await p.WaitForExitAsync(CancellationToken.None);
            lock (err) return (-1, err.ToString());
        }
        p.WaitForExit(); // drains the redirected streams
        lock (err) return (p.ExitCode, err.ToString());
    }

    /// <summary>
    /// Checks the recorder step by step: the network (a TCP connection), ffmpeg, the sign-in and a snapshot from the
    /// channel's live picture, the recorder's clock against this PC (the Date of its RTSP answers, read off ffmpeg's
    /// trace) with a suggested offset when they differ, and a recording from three minutes ago. A failed step skips
    /// the ones after it.
    /// </summary>
    public static async Task<CheckResult> CheckAsync(string? ffmpeg, DvrConfig cfg, int channel)
    {
        var watch = Stopwatch.StartNew();
        var r = new CheckResult { PcClock = AlgeriaNow().DateTime };
        var titles = new[] { "الشبكة", "قارئ الفيديو", "الدخول إلى الجهاز", "ساعة الجهاز", "التسجيل" };
        void Step(string state, string text) => r.Steps.Add(new CheckStep { Title = titles[r.Steps.Count], State = state, Text = text });
        CheckResult Done()
        {
            while (r.Steps.Count < titles.Length) Step("skip", "");
            r.Error = r.Steps.FirstOrDefault(s => s.State == "bad")?.Text;
            r.Ok = r.Error == null;
            r.Took = watch.Elapsed;
            return r;
        }

        if (!await CanReachAsync(cfg.Host, cfg.Port)) { Step("bad", $"جهاز التسجيل {cfg.Host} لا يرد على المنفذ {cfg.Port}."); return Done(); }
        Step("ok", $"{cfg.Host} يرد على المنفذ {cfg.Port}");
        if (ffmpeg == null) { Step("bad", "قارئ الفيديو (ffmpeg) غير موجود على هذا الكمبيوتر."); return Done(); }
        Step("ok", "ffmpeg جاهز");

        var snapshot = Path.Combine(Path.GetTempPath(), $"melrolix-snap-{Guid.NewGuid():N}.jpg");
        var dates = new List<DateTime>();
        var run = await RunAsync(ffmpeg, new List<string>
        {
            "-hide_banner", "-nostdin", "-y", "-loglevel", "trace", "-rtsp_transport", "tcp", "-timeout", "10000000",
            "-i", Rtsp.Url(cfg, channel), "-frames:v", "1", "-update", "1", "-q:v", "4", snapshot,
        }, TimeSpan.FromSeconds(30), null, CancellationToken.None);
        foreach (var line in run.Err.Split('\n'))
        {
            var at = line.IndexOf("line='Date: ", StringComparison.Ordinal);
            if (at >= 0 && DateTime.TryParse(line[(at + 12)..].TrimEnd('\r', '\'', ' '), CultureInfo.InvariantCulture,
                    DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var d)) dates.Add(d);
        }
        if (run.Code != 0 || !File.Exists(snapshot))
        {
            var f = Failure((run.Code, run.Err.Contains("Server returned 401") ? "401" : run.Err.Contains("Server returned 404") ? "404" : LastLines(run.Err)), cfg, 0);
            Step("bad", f.Kind == "notfound" ? $"القناة {channel} لا توجد على جهاز التسجيل." : f.Message);
            return Done();
        }
        r.SnapshotPath = snapshot;
        Step("ok", $"دخل بالمستخدم {cfg.User} ووصلت صورة من القناة {channel}");

        if (dates.Count == 0) Step("warn", "لم يذكر الجهاز ساعته؛ قارن الوقت على الصورة بساعة هذا الكمبيوتر.");
        else
        {
            var recorderUtc = dates[^1];
            r.RecorderClock = new DateTimeOffset(recorderUtc, TimeSpan.Zero).ToOffset(Rtsp.RecorderOffset).DateTime;
            var drift = (int)Math.Round((recorderUtc - DateTime.UtcNow).TotalMinutes);
            if (Math.Abs(drift) < 2) Step("ok", "ساعة الجهاز توافق ساعة هذا الكمبيوتر");
            else
            {
                r.SuggestedOffset = drift;
                Step("warn", $"ساعة الجهاز تختلف بـ {drift} دقيقة عن هذا الكمبيوتر");
            }
        }

        var probe = Path.Combine(Path.GetTempPath(), $"melrolix-probe-{Guid.NewGuid():N}.mp4");
        var now = DateTimeOffset.UtcNow;
        var pull = await PullAsync(ffmpeg, cfg, channel, now.AddMinutes(-3), now.AddMinutes(-3).AddSeconds(1), false, "480p", probe, null, CancellationToken.None);
        try { File.Delete(probe); } catch { }
        Step(pull.Ok ? "ok" : "bad", pull.Ok ? "يوجد تسجيل قبل ثلاث دقائق" : pull.Kind is "notfound" or "empty" ? "لا يوجد تسجيل للكاميرا الأساسية قبل ثلاث دقائق." : pull.Message);
        return Done();
    }

    private static string LastLines(string e) =>
        string.Join("\n", e.Split('\n').Where(l => !l.Contains("line='") && l.Trim().Length > 0).TakeLast(2));
}
