/*
 * Static value converters for view bindings. WConv turns a bool into one of two brushes, parsed
 * from hex by W.B, and scales a percentage by a parameter. VideoConv splits a 0..1 fraction into
 * two star grid lengths and turns a bool into a border thickness.
 */
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace MelroLix.Desktop.ViewModels;

public static class WConv
{
    private static IValueConverter B(string on, string off) =>
        new FuncValueConverter<bool, IBrush>(v => W.B(v ? on : off));

    public static readonly IValueConverter ChipBg = B("#14417E", "#FFFFFF");
    public static readonly IValueConverter ChipBorder = B("#14417E", "#E3E7EF");
    public static readonly IValueConverter ChipFg = B("#FFFFFF", "#3A465B");
    public static readonly IValueConverter ChipCountBg = B("#2A5FA8", "#EEF1F6");
    public static readonly IValueConverter RowSelected = B("#F3F6FC", "#FFFFFF");
    public static readonly IValueConverter CardSelected = B("#14417E", "#E3E7EF");
    public static readonly IValueConverter Gold = B("#E2B13C", "#2A3550");
    /// <summary>
    /// Clamps negatives to 0 and multiplies by the parameter, which defaults to 100. For example,
    /// value 40 with parameter "250" gives 40/100*250 = 100; a non-numeric parameter makes
    /// double.Parse throw.
    /// </summary>
    public static readonly IValueConverter Pct =
        new FuncValueConverter<double, string, double>((v, p) =>
            Math.Max(0, v) / 100 * double.Parse(p ?? "100",
                System.Globalization.CultureInfo.InvariantCulture));
}

public static class VideoConv
{
    /// <summary>
    /// Before and After weight the two sides v and 1 - v. The 0.001 floor keeps the emptied side
    /// positive, so v = 1 gives After a weight of 0.001.
    /// </summary>
    public static readonly IValueConverter Before =
        new FuncValueConverter<double, GridLength>(v =>
            new GridLength(Math.Max(0.001, v), GridUnitType.Star));
    public static readonly IValueConverter After =
        new FuncValueConverter<double, GridLength>(v =>
            new GridLength(Math.Max(0.001, 1 - v), GridUnitType.Star));
    public static readonly IValueConverter TestBorder =
        new FuncValueConverter<bool, Thickness>(v => new Thickness(v ? 2 : 0));
}
