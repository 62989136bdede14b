/*
 * Converts agreement months and dates between user-typed text, stored keys and display labels,
 * always under the invariant culture. ParseMonth and ParseDate normalize input to "yyyy-MM" and
 * "yyyy-MM-dd", or return null when no pattern fits. Month turns a stored key back into "MM/yyyy".
 */
using System;
using MelroLix.Desktop.Services;

namespace MelroLix.Desktop.ViewModels;

internal static class AgreementText
{
    public static string Months(int n) => n switch
    {
        2 => "شهران", 1 => "شهر واحد", _ => Fmt.Months(n)
    };
    /// <summary>
    /// Takes characters 5–6 and then 0–3, so any input of seven or more characters is rearranged;
    /// shorter input comes back unchanged.
    /// </summary>
    public static string Month(string yyyyMM) => yyyyMM.Length >= 7 ? $"{yyyyMM.Substring(5, 2)}/{yyyyMM.Substring(0, 4)}" : yyyyMM;

    public static string? ParseMonth(string s)
    {
        s = (s ?? "").Trim();
        // Patterns are tried in order and the first exact match wins. Null or blank input matches
        // none and yields null.
        foreach (var f in new[] { "MM/yyyy", "M/yyyy", "MM-yyyy", "M-yyyy", "yyyy-MM", "yyyy/MM", "yyyy-M", "yyyy/M", "MM/yy", "M/yy" })
            if (DateTime.TryParseExact(s, f, System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out var d))
                return d.ToString("yyyy-MM", System.Globalization.CultureInfo.InvariantCulture);
        return null;
    }

    public static string? ParseDate(string s)
    {
        s = (s ?? "").Trim();
        return DateTime.TryParseExact(s, new[] { "dd/MM/yyyy", "d/M/yyyy", "dd-MM-yyyy", "d-M-yyyy", "yyyy-MM-dd" },
            System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out var d)
            ? d.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) : null;
    }

    public static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;
}
