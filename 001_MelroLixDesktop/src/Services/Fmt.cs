/*
 * Turns decimals, ISO date strings and names into display text for an Arabic-language UI. Numbers
 * are formatted with the invariant culture, so the output does not change with the machine's
 * regional settings. The money helpers prefix a left-to-right mark, and Short picks millions,
 * thousands or full money by size. Date helpers accept only yyyy-MM-dd text, and month and day
 * names come from fixed arrays.
 */
using System;
using System.Globalization;

namespace MelroLix.Desktop.Services;

/// Formatting helpers (DA amounts, compact millions, percentages, Arabic dates).
public static class Fmt
{
    /// <summary>
    /// With the invariant culture, "#,0.00" groups with commas and uses a dot for decimals: 2386750
    /// becomes "2,386,750.00".
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// LRM prefix keeps “2 386 750 DA” readable inside RTL text.
    public static string Money(decimal v) => "\u200E" + Amount(v) + " DA";

    public static string Money(decimal v, string currency) => "\u200E" + Amount(v) + " " + CurrencyLabel(currency);

    /// Unit label for the money column: DA for dinars (or no currency), otherwise the currency code.
    public static string CurrencyLabel(string currency) =>
        string.IsNullOrEmpty(currency) || currency == "DZD" ? "DA" : currency;

    public static string Amount(decimal v) => v.ToString("#,0.00", Inv);

    public static string Count(decimal v) => v.ToString("#,0", Inv);

    /// 2 386 750 → "2.4" (millions) for KPI tiles.
    public static string Millions(decimal v) => (v / 1_000_000m).ToString("0.0", Inv);

    public static string Short(decimal v)
    {
        // 2386750 gives "2.4M" and 1500 gives "1.5K", while 999 and any negative value fall
        // through to the full Money text.
        if (v >= 1_000_000) return Millions(v) + "M";
        if (v >= 1_000) return (v / 1000m).ToString("0.#", Inv) + "K";
        return Money(v);
    }

    public static string Pct(decimal v) => v.ToString("0.0", Inv) + "%";

    /// Signed month-over-month change wording.
    public static string Change(decimal v)
    {
        if (v == 0) return "دون تغيير";
        return (v > 0 ? "زيادة " : "تراجع ") + Math.Abs(v).ToString("0.0", Inv) + "%";
    }

    public static string Date(string iso)
    {
        // Only exact yyyy-MM-dd parses; anything else, including null, shows a dash.
        if (!DateTime.TryParseExact(iso, "yyyy-MM-dd", Inv, DateTimeStyles.None, out var d)) return "—";
        return d.ToString("dd/MM/yyyy", Inv);
    }

    public static string MonthYear(string iso)
    {
        // Unlike Date, a failed parse gives an empty string here.
        if (!DateTime.TryParseExact(iso, "yyyy-MM-dd", Inv, DateTimeStyles.None, out var d)) return "";
        return d.ToString("MM/yy", Inv);
    }

    /// <summary>
    /// Counts from 3 to 10 take the first plural form, and every other count, including 1, 2 and 11
    /// or more, takes the second.
    /// </summary>
    public static string Months(int n) => n switch
    {
        >= 3 and <= 10 => $"{n} أشهر",
        _ => $"{n} شهراً",
    };

    private static readonly string[] MonthNames =
    {
        "جانفي", "فيفري", "مارس", "أفريل", "ماي", "جوان",
        "جويلية", "أوت", "سبتمبر", "أكتوبر", "نوفمبر", "ديسمبر",
    };

    private static readonly string[] Days =
    {
        "الأحد", "الإثنين", "الثلاثاء", "الأربعاء", "الخميس", "الجمعة", "السبت",
    };

    /// <summary>
    /// Month is 1-based, and values outside 1–12 throw IndexOutOfRangeException.
    /// </summary>
    public static string MonthName(int month) => MonthNames[month - 1];

    /// <summary>
    /// The year is read from characters 0–3 and the month from characters 5–6, so the input must be
    /// at least seven characters long.
    /// </summary>
    public static string MonthLabel(string yyyyMM) =>
        $"{MonthName(int.Parse(yyyyMM.Substring(5, 2)))} {yyyyMM.Substring(0, 4)}";

    /// <summary>
    /// DayOfWeek counts from Sunday as 0, so Days must stay in that order.
    /// </summary>
    public static string DayName(DateTime d) => Days[(int)d.DayOfWeek];

    public static string LongToday()
    {
        var d = DateTime.Now;
        return $"{Days[(int)d.DayOfWeek]} {d.Day} {MonthName(d.Month)} {d.Year}";
    }

    public static string Initials(string name)
    {
        // "a b c" gives "ac", one word gives its first letter, and an empty or all-space name
        // gives "".
        var parts = name.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        return parts.Length switch
        {
            0 => "",
            1 => parts[0].Substring(0, 1),
            _ => $"{parts[0][0]}{parts[parts.Length - 1][0]}",
        };
    }
}
