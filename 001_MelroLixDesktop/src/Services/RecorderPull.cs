using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MelroLix.Contracts;

namespace MelroLix.Desktop.Services;

/// <summary>The recorder's RTSP side.</summary>
public static class Rtsp
{
    /// <summary>Recorders keep Algerian time (UTC+1, no summer time).</summary>
    public static readonly TimeSpan RecorderOffset = TimeSpan.FromHours(1);
}

/// <summary>
/// Pulls clips from the shop's recorder with ffmpeg and checks the connection to it. The pull
/// and the check come with the cameras issue.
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

    public static Task<PullResult> PullAsync(string ffmpeg, DvrConfig cfg, int channel,
        DateTimeOffset startAt, DateTimeOffset endAt, bool audio, string quality, string outputPath,
        Action<double>? progress, CancellationToken ct) => throw new NotImplementedException();

    public static Task<CheckResult> CheckAsync(string? ffmpeg, DvrConfig cfg, int channel)
        => throw new NotImplementedException();
}
