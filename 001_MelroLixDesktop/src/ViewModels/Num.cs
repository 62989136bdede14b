using System;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

/// <summary>Parse a user-typed amount tolerantly — comma and space separators
/// are stripped, and an unparsable value yields null rather than 0.</summary>
static class Num
{
    /// <summary>
    /// A comma is always treated as a group separator: "1,250.5" gives 1250.5, and "1,5" gives 15.
    /// </summary>
    public static decimal? Parse(string? s) =>
        decimal.TryParse((s ?? "").Replace(",", "").Replace(" ", ""),
            System.Globalization.NumberStyles.Number,
            System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : null;

    /// <summary>Escape a free-text query value for the URL — an Arabic shop or
    /// customer name would otherwise travel raw.</summary>
    public static string Q(string? s) => Uri.EscapeDataString(s?.Trim() ?? "");

    /// <summary>One optional <c>&amp;</c>-terminated query parameter, id-named.</summary>
    public static string Id(string name, Guid? id) => id is { } g ? $"{name}={g}&" : "";
}
