/*
 * Builds the reconciliation file card in code. The card is a bordered two-column grid with a type
 * badge on the left and, on the right, a stack holding the file name, a summary with the line
 * count and total, the deducted amount and status badges. Every text and visibility binding is
 * given only a path, so it resolves against the view's DataContext, which supplies FileName,
 * LineCount, Total, Deducted and Status. Brushes are looked up by key through Res, and StateBadge
 * builds the per-status badges that BuildFileCard lines up in a row.
 */
namespace MelroLix.Desktop.Views;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;

public partial class ReconcileView : UserControl
{
    // Card for the loaded file: type badge, name, totals and read/approval state.
    private Control BuildFileCard()
    {
        var card = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(12, 10, 12, 10),
            Margin = new Thickness(0, 0, 10, 0),
        };
        // Brushes are fetched once through Res and set as local values, so each keyed resource is
        // read only when the card is built.
        card.SetValue(Border.BorderBrushProperty, Res("Line"));

        // The Auto column takes the badge's fixed 38-pixel width and the star column gives the
        // info stack the rest, which bounds the width that the ellipsis trimming below works
        // within.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        card.Child = grid;

        var badge = new Border
        {
            Width = 38,
            Height = 44,
            CornerRadius = new CornerRadius(8),
            BorderThickness = new Thickness(1),
            VerticalAlignment = VerticalAlignment.Center,
        };
        badge.SetValue(Border.BackgroundProperty, Res("Blue50"));
        badge.SetValue(Border.BorderBrushProperty, Res("Blue100"));
        grid.Children.Add(badge);

        var badgeStack = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Spacing = 1 };
        badge.Child = badgeStack;

        var fileIcon = new Icon { Kind = "file-text", Width = 16, Height = 16, HorizontalAlignment = HorizontalAlignment.Center };
        fileIcon.SetValue(Icon.ForegroundProperty, Res("Primary"));
        badgeStack.Children.Add(fileIcon);

        // The type label is fixed text and is not bound to the loaded file.
        var fileType = new TextBlock { Text = "TXT", FontSize = 8, FontWeight = FontWeight.Bold, HorizontalAlignment = HorizontalAlignment.Center };
        fileType.SetValue(TextBlock.ForegroundProperty, Res("Primary"));
        badgeStack.Children.Add(fileType);

        var info = new StackPanel { Margin = new Thickness(11, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(info, 1);
        grid.Children.Add(info);

        var name = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            FontSize = 12,
            FlowDirection = FlowDirection.LeftToRight,
            HorizontalAlignment = HorizontalAlignment.Right,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        name.Bind(TextBlock.TextProperty, new Binding("FileName"));
        info.Children.Add(name);

        var summary = new TextBlock { FontSize = 11, TextTrimming = TextTrimming.CharacterEllipsis };
        summary.Classes.Add("small");
        var lineCount = new Run();
        lineCount.Bind(Run.TextProperty, new Binding("LineCount") { Mode = BindingMode.OneWay });
        summary.Inlines!.Add(lineCount);
        summary.Inlines.Add(new Run(" سطراً · "));
        var total = new Run();
        // The leading left-to-right mark keeps the number and the DA suffix in order inside
        // right-to-left text; for example 12345.6 becomes 12,345.60 DA, grouped by thousands with
        // two decimals.
        total.Bind(Run.TextProperty, new Binding("Total") { Mode = BindingMode.OneWay, StringFormat = "\u200E{0:#,0.00} DA" });
        summary.Inlines.Add(total);
        info.Children.Add(summary);

        var deducted = new TextBlock { FontSize = 11 };
        deducted.Classes.Add("small");
        deducted.Inlines!.Add(new Run("اقتُطع "));
        var deductedAmount = new Run { FontWeight = FontWeight.Bold };
        // Unlike Total, this amount is formatted by the ShortMoney converter, and the DA suffix is
        // a separate run so that it can share the same bold Ok brush.
        deductedAmount.Bind(Run.TextProperty, new Binding("Deducted") { Mode = BindingMode.OneWay, Converter = Conv.ShortMoney });
        deductedAmount.SetValue(TextElement.ForegroundProperty, Res("Ok"));
        deducted.Inlines.Add(deductedAmount);
        var currency = new Run(" DA") { FontWeight = FontWeight.Bold };
        currency.SetValue(TextElement.ForegroundProperty, Res("Ok"));
        deducted.Inlines.Add(currency);
        info.Children.Add(deducted);

        var states = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4, Margin = new Thickness(0, 2, 0, 0) };
        // Both badges are always added to the row, and each one's visibility binding decides
        // whether it shows for the current Status.
        states.Children.Add(StateBadge("Approved", "check-check", "معتمد"));
        states.Children.Add(StateBadge("Review", "circle-check", "قُرئ كاملاً"));
        info.Children.Add(states);

        return card;
    }

    // Small icon + label, visible only while the status equals the given state.
    private Control StateBadge(string state, string iconKind, string label)
    {
        var badge = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 3 };
        // The state string is passed to the Is converter as its parameter, so one converter serves
        // every badge.
        badge.Bind(Visual.IsVisibleProperty, new Binding("Status") { Converter = Conv.Is, ConverterParameter = state });

        var icon = new Icon { Kind = iconKind, Width = 13, Height = 13 };
        icon.SetValue(Icon.ForegroundProperty, Res("Ok"));
        badge.Children.Add(icon);

        var text = new TextBlock { Text = label, FontSize = 11, FontWeight = FontWeight.Bold };
        text.SetValue(TextBlock.ForegroundProperty, Res("Ok"));
        badge.Children.Add(text);

        return badge;
    }

    /// <summary>
    /// FindResource searches from this view upward, so resources defined on the view, its ancestors
    /// or the application can supply the brushes.
    /// </summary>
    private object? Res(string key) => this.FindResource(key);
}
