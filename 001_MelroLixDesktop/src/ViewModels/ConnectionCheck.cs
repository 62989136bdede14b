/*
 * Turns the result of a recorder connection check into data the check screen can display, and
 * supplies the list of clock-offset choices. ConnectionCheckView wraps one CheckResult. Its
 * constructor decodes the optional snapshot once and wraps each reported step in a CheckStepRow,
 * keeping their order. The badge, subtitle and clock texts are recomputed from the result on every
 * read. Each step's state string picks its icon and brush, and unknown states fall back to a
 * neutral choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;

namespace MelroLix.Desktop.ViewModels;

/// <summary>فرق التوقيت المعروضة للاختيار.</summary>
public sealed class OffsetOption
{
    public int Minutes { get; init; }
    public string Label { get; init; } = "";
    public override string ToString() => Label;

    /// <summary>
    /// Preset offsets in minutes, from −120 to +120 in steps of 60, with zero first as the
    /// recommended choice.
    /// </summary>
    public static readonly List<OffsetOption> All = new()
    {
        new() { Minutes = 0, Label = "بلا فرق (موصى به)" },
        new() { Minutes = -60, Label = "−1 ساعة" },
        new() { Minutes = 60, Label = "+1 ساعة" },
        new() { Minutes = -120, Label = "−2 ساعة" },
        new() { Minutes = 120, Label = "+2 ساعة" },
    };

    /// <summary>يُبنى على الفرق المخزّن حتى لو لم يوجد في القائمة — وإلا يُقرأ بصمت كأنه بلا فرق.</summary>
    public static OffsetOption For(int minutes) =>
        All.FirstOrDefault(o => o.Minutes == minutes)
        ?? new() { Minutes = minutes, Label = $"{(minutes > 0 ? "+" : "−")}{Math.Abs(minutes)} دقيقة" };
}

/// <summary>نتيجة اختبار الاتصال للعرض: لقطة + خطوات وشارة.</summary>
public sealed class ConnectionCheckView
{
    public Guid ShopId { get; }
    public Services.RecorderPull.CheckResult R { get; }
    public string CameraName { get; }

    /// <summary>
    /// All state is set here and never changes, so the view is a fixed snapshot of one check for
    /// one shop.
    /// </summary>
    public ConnectionCheckView(Guid shopId, Services.RecorderPull.CheckResult r, string camera)
    {
        ShopId = shopId;
        R = r;
        CameraName = camera;

        // The snapshot is decoded at a width of 640 and the file is closed inside the try; any
        // error, such as a missing or corrupt file, leaves Snapshot null so HasSnapshot is false.
        if (r.SnapshotPath is { } p)
            try { using var s = System.IO.File.OpenRead(p); Snapshot = Bitmap.DecodeToWidth(s, 640, BitmapInterpolationMode.HighQuality); }
            catch { }

        Steps = r.Steps.Select(x => new CheckStepRow(x)).ToList();
    }

    public Bitmap? Snapshot { get; }
    public bool HasSnapshot => Snapshot != null;
    public List<CheckStepRow> Steps { get; }

    /// <summary>
    /// Three outcomes: a failed result gives "Late"; a successful result with no "warn" step gives
    /// "Matched"; a successful result with at least one "warn" step gives "Pending".
    /// </summary>
    public string Badge => !R.Ok ? "Late" : !R.Steps.Any(x => x.State == "warn") ? "Matched" : "Pending";

    /// <summary>
    /// Uses the same decision as Badge, so the text and the badge key always agree.
    /// </summary>
    public string BadgeText => !R.Ok ? "فشل" : !R.Steps.Any(x => x.State == "warn") ? "ناجح" : "يحتاج انتباه";

    /// <summary>
    /// Duration is rounded up to whole seconds, so a check that took 2.1 s shows 3.
    /// </summary>
    public string Subtitle =>
        $"من هذا الكمبيوتر · اليوم {Services.RecorderPull.AlgeriaNow():HH:mm:ss} · استغرق {(int)Math.Ceiling(R.Took.TotalSeconds)} ثانية";

    /// <summary>
    /// Shows a dash when the recorder reported no clock.
    /// </summary>
    public string RecorderClock => R.RecorderClock is { } t ? t.ToString("HH:mm:ss", W.Inv) : "—";
    public string PcClock => R.PcClock.ToString("HH:mm:ss", W.Inv);
    /// <summary>
    /// Clocks are shown whenever a snapshot path exists, even without a recorder clock, in which
    /// case RecorderClock shows a dash.
    /// </summary>
    public bool HasClocks => R.SnapshotPath != null;
    public string Osd => "CH · " + CameraName;
}

// ─────────────────────────────────────────────────────────────────────────────
// صفوف واجهة اختبار الاتصال.
// ─────────────────────────────────────────────────────────────────────────────

/// <summary>خطوة من خطوات اختبار الاتصال.</summary>
public sealed class CheckStepRow
{
    Services.RecorderPull.CheckStep s;
    public CheckStepRow(Services.RecorderPull.CheckStep s) => this.s = s;

    public string Title => s.Title;
    /// <summary>
    /// Skipped steps replace their own text with a note that the test stopped before reaching them.
    /// </summary>
    public string Text => s.State == "skip" ? "لم يُفحص (توقف الاختبار قبله)" : s.Text;

    /// <summary>
    /// Any state other than ok, warn or bad, including "skip", gets the ellipsis icon.
    /// </summary>
    public string Icon => s.State switch
    {
        "ok" => "circle-check",
        "warn" => "triangle-alert",
        "bad" => "circle-x",
        _ => "ellipsis",
    };

    /// <summary>
    /// Uses the same state mapping as Icon, with the same neutral fallback.
    /// </summary>
    public IBrush Color => W.B(s.State switch
    {
        "ok" => "#15803D",
        "warn" => "#B8740B",
        "bad" => "#CF3A2C",
        _ => "#97A1B3",
    });
}
