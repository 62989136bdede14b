using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Microsoft.Win32;

namespace MelroLix.Desktop.Services;

/// A CSV open in Excel assumes the list separator of the *user's* regional settings,
/// and silently destroys the file when that doesn't match — semicolon in a French
/// (Algeria) Windows, comma in English. Build with the right one.
public static class Csv
{
    /// The comma on Linux/macOS/Android, otherwise the Windows list separator.
    public static string Separator()
    {
        try
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                using var key = Registry.CurrentUser.OpenSubKey(@"Control Panel\International");
                // Only a one-character separator is used. A missing or longer value falls back to
                // the comma.
                if (key?.GetValue("sList") is string s && s.Length == 1) return s;
            }
        }
        catch { }
        // A failed registry read also ends here.
        return ",";
    }

    /// UTF-8 with a BOM, so Excel reads Arabic names correctly, with cells joined by the
    /// list separator Excel expects.
    public static byte[] Build(IEnumerable<string[]> rows)
    {
        var sep = Separator();
        var sb = new StringBuilder();
        foreach (var r in rows) sb.Append(string.Join(sep, r.Select(v => Cell(v, sep)))).Append("\r\n");
        // GetBytes never writes the BOM itself, so the preamble is prepended below.
        var body = new UTF8Encoding(true).GetBytes(sb.ToString());
        var pre = Encoding.UTF8.GetPreamble();
        var all = new byte[pre.Length + body.Length];
        pre.CopyTo(all, 0);
        body.CopyTo(all, pre.Length);
        return all;
    }

    private static string Cell(string? v, string sep)
    {
        v ??= "";
        // Article codes are digits with a leading zero that Excel treats as a number and eats.
        if (v.Length > 1 && v[0] == '0' && v.All(char.IsDigit)) return "=\"" + v + "\"";
        // A cell holding the separator, a quote or a newline is quoted, with inner quotes doubled:
        // a"b becomes "a""b".
        if (!v.Contains(sep) && !v.Contains("\"") && !v.Contains("\n")) return v;
        return "\"" + v.Replace("\"", "\"\"") + "\"";
    }

    public static void Open(string path)
    {
        // A failure to open the file is ignored.
        try { Process.Start(new ProcessStartInfo(path) { UseShellExecute = true }); } catch { }
    }
}
