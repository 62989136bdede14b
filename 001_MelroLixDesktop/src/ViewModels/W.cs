/*
 * Formatting helpers for the views. They format times at a fixed one-hour offset, byte sizes,
 * Arabic minute wording and yyyy-MM-dd period bounds with the invariant culture, and they parse
 * hex brushes.
 */
using System;
using System.Globalization;
using Avalonia.Media;

namespace MelroLix.Desktop.ViewModels;

/// <summary>أدوات تنسيق للواجهة.</summary>
internal static class W
{
    public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static string Local(DateTimeOffset t, string f = "dd/MM HH:mm") =>
        t.ToOffset(TimeSpan.FromHours(1)).ToString(f, Inv);

    public static string Local(DateTimeOffset? t, string f = "dd/MM HH:mm") =>
        t.HasValue ? Local(t.Value, f) : "—";

    public static string Size(long bytes) => bytes switch
    {
        < 1024L * 1024 => (bytes / 1024.0).ToString("0", Inv) + " KB",
        < 1024L * 1024 * 1024 => (bytes / 1024.0 / 1024).ToString("0", Inv) + " MB",
        _ => (bytes / 1024.0 / 1024 / 1024).ToString("0.0#", Inv) + " GB",
    };

    public static IBrush B(string hex) => Brush.Parse(hex);

    public static string Today => DateTime.Now.ToString("yyyy-MM-dd", Inv);
    public static DateTime WeekStart
    {
        get
        {
            var d = DateTime.Today;
            // On Wednesday (DayOfWeek 3), (3+1)%7 = 4 steps back four days; on Saturday (6) the
            // step is 0.
            return d.AddDays(-((((int)d.DayOfWeek) + 1) % 7)); // السبت
        }
    }
    public static string Iso(DateTime d) => d.ToString("yyyy-MM-dd", Inv);

    /// <summary>
    /// Whole minutes use Arabic singular, dual and plural wording; other values get one decimal, so
    /// 90 seconds gives "1.5".
    /// </summary>
    public static string Minutes(int seconds) =>
        seconds % 60 == 0
            ? (seconds / 60) switch
            {
                1 => "دقيقة",
                2 => "دقيقتان",
                _ => $"{seconds / 60} دقائق",
            }
            : $"{seconds / 60.0:0.#} دقيقة";
}
