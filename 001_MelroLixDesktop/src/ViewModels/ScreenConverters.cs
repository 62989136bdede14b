/*
 * Provides static converters that turn a bool or a review-status string into brushes or text for
 * XAML bindings on document, file and sale screens. Each converter parses its color string into a
 * new brush on every conversion, so these classes hold no shared state.
 */
using System.Net.Http;
using Avalonia;
using MelroLix.Contracts;
using Avalonia.Data.Converters;
using MelroLix.Desktop.Services;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Threading;

namespace MelroLix.Desktop.ViewModels;

/// <summary>
/// Every member maps true to the attached-slot look and false to the missing look. Change them
/// together so a slot's border, background, icon and label still agree.
/// </summary>
public static class DocConv
{
    public static readonly IValueConverter SlotBorder =
        new FuncValueConverter<bool, IBrush>(v => Brush.Parse(v ? "#BFE3CB" : "#E3E7EF"));
    public static readonly IValueConverter SlotBg = new FuncValueConverter<bool, IBrush>(v => Brush.Parse(v ? "#F6FBF7" : "#F8FAFD"));
    public static readonly IValueConverter IconBg = new FuncValueConverter<bool, IBrush>(v => Brush.Parse(v ? "#E5F4EA" : "#EEF1F5"));
    public static readonly IValueConverter IconFg = new FuncValueConverter<bool, IBrush>(v => Brush.Parse(v ? "#15803D" : "#7A8498"));
    public static readonly IValueConverter DoneText = new FuncValueConverter<bool, string>(v => v ? "مرفقة" : "ناقصة");
    public static readonly IValueConverter AnalyzeText = new FuncValueConverter<bool, string>(v => v ? "إعادة القراءة" : "قراءة الوثائق");
}
public static class FileConv
{
    /// <summary>
    /// Any status other than Pending, NeedsInfo or Rejected, including an unknown one, falls to the
    /// last color. Fg and Bg must list the same cases so text and background stay paired.
    /// </summary>
    private static string Fg(string r) => r switch { "Pending" => "#B8740B", "NeedsInfo" => "#7C3AED", "Rejected" => "#CF3A2C", _ => "#15803D" };
    private static string Bg(string r) => r switch { "Pending" => "#FBF1DE", "NeedsInfo" => "#F0E9FE", "Rejected" => "#FCEAE7", _ => "#E5F4EA" };
    public static readonly IValueConverter ReviewFg = new FuncValueConverter<string, IBrush>(v => Brush.Parse(Fg(v)));
    public static readonly IValueConverter ReviewBg = new FuncValueConverter<string, IBrush>(v => Brush.Parse(Bg(v)));
}
public static class SaleConv
{
    public static readonly IValueConverter SaveFg = new FuncValueConverter<bool, IBrush>(v => Brush.Parse(v ? "#CF3A2C" : "#5B6578"));
    public static readonly IValueConverter CheckIcon = new FuncValueConverter<bool, string>(v => v ? "circle-check" : "circle-alert");
    public static readonly IValueConverter CheckFg = new FuncValueConverter<bool, IBrush>(v => Brush.Parse(v ? "#15803D" : "#B8740B"));
}
